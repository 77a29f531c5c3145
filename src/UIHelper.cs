/*
 * Gathers the game's text formatting, colour palette and immediate-mode GUI helpers in one static
 * class. The static constructor fills the palette and three cultures once. MoneyToString picks one
 * of those cultures by language, and several unit formatters convert metric input to imperial when
 * the American unit system is set, then append a localized, optionally tinted unit after the
 * cached Space separator. DrawLine and DrawButton lay out columns across a caller-held Rect using
 * shared mutable state (IsHeader, CurrentWidth and CurrentGuiStyle), which the Alignment helpers
 * set beforehand. Each GUIStyle property builds its style and background texture on first read and
 * reuses it after, some taking colours from SpecialModifiersGUI.Context at that moment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

// ReSharper disable RedundantStringFormatCall
public static class UIHelper {

	/// <summary>
	/// Shared size value with three uses here: the font size of the node styles, the pixel size of
	/// every texture CreateTexture makes, and the divisor that extracts the last digit in
	/// DaysHoursToString's plural choice.
	/// </summary>
	public const int InspectorSpaceValue = 10;
	public const int ItemHieght = 22;
	public const int DebugColumnWidth = 100;
	/// <summary>
	/// Seconds allowed between two clicks for IsDoubleClick to report a double click. It is
	/// measured against Time.realtimeSinceStartup, so it ignores timeScale.
	/// </summary>
	public const float DoubleClickInterval = 0.5f;
	/// <summary>
	/// Resources path loaded by GUIStyleFontMonoEmptyBg. Resources.Load returns null if nothing is
	/// there, and the "as Font" cast gives null for an asset of another type, leaving that style's
	/// font null.
	/// </summary>
	public const string PathFontDejavuSansMono = "UI/Fonts/DejaVuSans/DejaVuSansMono";

	/// <summary>
	/// Palette colours assigned once in the static constructor. They are public mutable fields, so
	/// an assignment anywhere changes every later use.
	/// </summary>
	public static Color clrTextDescription;
	public static Color clrTextValue;
	public static Color clrDarkRed;
	public static Color clrDarkRed2;
	public static Color clrCream;
	public static Color clrDarkGreen;
	public static Color clrDarkGreen2;
	public static Color clrLightGreen;
	public static Color clrLightGray;
	public static Color clrDarkGray;
	public static Color clrLightRed;

	public static Color clrTownWayEnable;
	public static Color clrTownWayDisable;
	public static Color clrTownNoWay;
	public static Color clrTownWithPlayer;
	public static Color clrGoodsLine;
	public static Color clrEmpty;
	public static Color clrPanel_F1_bg;

	public static Color clrPositive;
	public static Color clrNegative;
	public static Color ClrHighlight2;
	public static Color clrPositiveDarkBG;
	public static Color clrNegativeDarkBG;

	public static Color clrGoodsPriceProfit;
	public static Color clrGoodsPriceLoss;
	public static Color clrUnits;
	public static Color clrUnitsDark;
	public static Color clrHeader;

	/// <summary>
	/// Negative inset used on all four sides of rectOffset, which the node, NPC and hot-key styles
	/// take as their border.
	/// </summary>
	private const int border = -2;

	/// <summary>
	/// Each read yields a fresh opaque colour from three separate Random.value draws, so two reads
	/// normally differ.
	/// </summary>
	public static UnityEngine.Color RndColor
	{
		get { return new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value); }
	}

	/// <summary>
	/// Read from SpecialModifiersGUI.Context on every access, unlike Space, so a change to the
	/// context shows up on the next read.
	/// </summary>
	public static Color ClrHighlight
	{
		get { return SpecialModifiersGUI.Context.rtfColorC; }
	}

	public static Color ClrHighlightDark
	{
		get { return SpecialModifiersGUI.Context.rtfColorD; }
	}

	/// <summary>
	/// Hex form of ClrHighlight without alpha, produced by ColorToHex each time it is read.
	/// </summary>
	public static string ClrHighlightHex
	{
		get { return ColorToHex(SpecialModifiersGUI.Context.rtfColorC); }
	}

	public static string ClrHighlightDarkHex
	{
		get { return ColorToHex(SpecialModifiersGUI.Context.rtfColorD); }
	}

	private static string _space;
	/// <summary>
	/// Caches the context's space symbol on first read, so later changes to
	/// SpecialModifiersGUI.Context.spaceSimbol are not seen. Most formatters below put this between
	/// a value and its unit.
	/// </summary>
	public static string Space
	{
		get { return _space ?? (_space = SpecialModifiersGUI.Context.spaceSimbol); }
	}

	/// <summary>
	/// MoneyToString picks among these three for digit grouping; the static constructor blanks
	/// their currency symbols.
	/// </summary>
	public static CultureInfo cultureInfoAmerican;
	public static CultureInfo cultureInfoEuropean;
	public static CultureInfo cultureInfoEastEuro;

	public static string unicodeStar;
	public static string unicodeQuestion;

	/// <summary>
	/// While true, every DrawLine label is wrapped in clrHeader. Nothing in this class resets it,
	/// so callers must clear it after a header row.
	/// </summary>
	public static bool IsHeader;
	/// <summary>
	/// Column width in pixels for DrawLine and DrawButton. SetCurrentWidth and the Alignment
	/// helpers change it, and the static constructor starts it at 50.
	/// </summary>
	public static int CurrentWidth;

	public static bool IsAmericanSystem
	{
		get { return Options.UnitsSystem == EUnitsSystem.American; }
	}

	/// <summary>
	/// Both properties read Options.UnitsSystem on every access. Most formatters below test
	/// IsAmericanSystem alone, so any setting other than American gets metric units.
	/// </summary>
	public static bool IsMetricSystem
	{
		get { return Options.UnitsSystem == EUnitsSystem.Metric; }
	}

	public static string newLine;
	public static string nonBreakingSpace;
	/// <summary>
	/// Runs once before the class is first used and fills the palette, cultures and text constants.
	/// The static readonly rectOffset initializer has already run before this body starts.
	/// </summary>
	static UIHelper() {
		clrTextDescription = GetColor( 146, 144, 128 );
		clrTextValue = GetColor( 223, 158, 92 );
		clrDarkRed = GetColor( 191, 48, 35 );
		clrDarkRed2 = GetColor( 182, 124, 104 );
		clrCream = GetColor( 238, 181, 152 );
		clrDarkGreen = GetColor( 140, 147, 96 );
		clrDarkGreen2 = GetColor( 26, 134, 58 );
		clrLightGreen = GetColor( 191, 201, 132 );
		clrLightGray = GetColor( 191, 191, 191 );
		clrDarkGray = GetColor( 142, 141, 124 );
		clrLightRed = GetColor( 255, 150, 150 );
		clrTownWayEnable = GetColor( 148, 132, 50 );
		clrTownWayDisable = GetColor( 148, 132, 50 );
		clrTownNoWay = GetColor( 70, 84, 90 );
		clrTownWithPlayer = GetColor( 148, 132, 50 );
		// Alpha 128 becomes about 0.502 after GetColor divides by 255, giving a half-transparent
		// line.
		clrGoodsLine = GetColor( 188, 188, 168, 128 );
		clrEmpty = GetColor( 0, 0, 0, 0 );
		clrPanel_F1_bg = GetColor( 0, 0, 0, 128 );
		// HexToColor always returns full alpha, so these three colours are opaque.
		clrPositive = HexToColor("#004000");
		clrNegative = HexToColor("#440000");
		ClrHighlight2 = HexToColor( "#FFFF99" );
		clrPositiveDarkBG = GetColor( 2, 255, 46 );
		clrNegativeDarkBG = GetColor( 255, 83, 83 );
		clrGoodsPriceProfit = GetColor(181, 230, 93);
		clrGoodsPriceLoss = GetColor(255, 245, 203);
		clrUnits = GetColor(180, 176, 142);
		clrUnitsDark = GetColor(80, 66, 38);
		clrHeader = Color.yellow;

		cultureInfoAmerican = new System.Globalization.CultureInfo( "en-US" );
		cultureInfoEuropean = new System.Globalization.CultureInfo( "de-DE" );
		cultureInfoEastEuro = new System.Globalization.CultureInfo( "ru-RU" );

		unicodeStar = "⋆";
		unicodeQuestion = "❓";

		CurrentWidth = 50;
		newLine = System.Environment.NewLine;
		nonBreakingSpace = "\u00A0";

		// Both branches blank the currency symbol so that MoneyToString can place "$" itself. They
		// differ only in the east-European group separator: the context's money spacing symbol
		// under the test flag, and an empty string otherwise, so 12345 then prints with no
		// grouping.
		if ( SpecialModifiersDebugFlags.Context.testMoneyFormat ) {
			cultureInfoAmerican.NumberFormat.CurrencySymbol = string.Empty;
			cultureInfoEuropean.NumberFormat.CurrencySymbol = string.Empty;
			cultureInfoEastEuro.NumberFormat.CurrencySymbol = string.Empty;
			cultureInfoEastEuro.NumberFormat.CurrencyGroupSeparator = SpecialModifiersGUI.Context.moneySpacingSymbol;
		} else {
			cultureInfoAmerican.NumberFormat.CurrencySymbol = string.Empty;
			cultureInfoEuropean.NumberFormat.CurrencySymbol = string.Empty;
			cultureInfoEastEuro.NumberFormat.CurrencySymbol = string.Empty;
			cultureInfoEastEuro.NumberFormat.CurrencyGroupSeparator = string.Empty;
		}
	}

	#region Shared functionality

	/// <summary>
	/// Forwards the root's transform; rootGO must not be null.
	/// </summary>
	public static GameObject FindGO(GameObject rootGO, string name)
	{
		return FindGO(rootGO.transform, name);
	}

	/// <summary>
	/// Looks the name up through the GetTransformInChildren extension and turns a missing result
	/// into null. Unity's bool test on tr also treats a destroyed transform as missing.
	/// </summary>
	public static GameObject FindGO(Transform transform, string name) {
		Transform tr = transform.GetTransformInChildren(name);
		return tr ? tr.gameObject : null;
	}

	/// <summary>
	/// With a root, the component comes from the named child of root; without one, GameObject.Find
	/// searches the active objects in the scene. Neither path checks the lookup before calling
	/// GetComponent, so the named object must exist. uiComponent is passed by ref so that a
	/// caller's field is filled in place.
	/// </summary>
	public static void SetUIComponent<T>(ref T uiComponent, string name, GameObject root = null) where T : Component
	{
		Transform rootTransform = root != null ? root.transform : null;
		uiComponent = rootTransform ? rootTransform.GetTransformInChildren(name).GetComponent<T>() : GameObject.Find( name ).GetComponent( typeof(T) ) as T;
	}

	#endregion

	#region Colors

	/// <summary>
	/// Channels are 0–255 and each is divided by 255: GetColor(255, 128, 0) gives (1, ~0.502, 0,
	/// 1). Alpha defaults to opaque.
	/// </summary>
	public static Color GetColor(int r, int g, int b, int a = 255)
	{
		return new Color(r/255f, g/255f, b/255f, a/255f);
	}

	/// <summary>
	/// The word comes from Organization.LocalizedAttitudeWord and the tint from Color01 with the
	/// same optional overrides, so a given value always maps to the same word and colour.
	/// </summary>
	public static string AttitudeToText( float value, Color negColor = default( Color ), Color zeroColor = default( Color ), Color posColor = default( Color ), bool useColor = true ) {
		string text = Organization.LocalizedAttitudeWord( value );
		Color clr = Color01( value, negColor, zeroColor, posColor );
		return useColor ? text.SetColor( clr ) : text;
	}

	/// <summary>
	/// default(Color) is transparent black and means "use the palette default", so that exact
	/// colour cannot be passed as an override. The value blends from the neutral colour toward the
	/// positive or negative one, and Color.Lerp clamps t to 0..1. So 0.5 gives halfway between
	/// clrLightGray and clrPositiveDarkBG, and -1 or below gives the full negative colour.
	/// </summary>
	public static Color Color01( float val, Color negColor = default( Color ), Color zeroColor = default( Color ), Color posColor = default( Color ) ) {
		Color posClr = posColor == default( Color ) ? clrPositiveDarkBG : posColor;
		Color zeroClr = zeroColor == default( Color ) ? clrLightGray : zeroColor;
		Color negClr = negColor == default( Color ) ? clrNegativeDarkBG : negColor;
		return val < 0 ? Color.Lerp( zeroClr, negClr, Mathf.Abs( val ) ) : Color.Lerp( zeroClr, posClr, val );
	}

	#endregion

	/// <summary>
	/// Converts hours to days for DaysHoursToString. 30 hours becomes 1.25 days: one day and six
	/// hours. With includeHours false only one part is allowed, so only the day shows. Under 24
	/// hours there is no day part, so the hours still show.
	/// </summary>
	public static string HoursToString(int hours, bool includeHours = true) {
		return DaysHoursToString(hours/24f, includeHours ? 2 : 1);
	}

	/// <summary>
	/// Draws a left-aligned and a right-aligned label in the same rect, giving a caption on the
	/// left and a value on the right. The background is cleared for both draws and restored after,
	/// but the passed style keeps MiddleRight alignment afterwards.
	/// </summary>
	private static void DrawLine(Rect pos, string left, string right, GUIStyle style)
	{
		Texture2D txt = style.normal.background;
		style.normal.background = null;
		style.alignment = TextAnchor.MiddleLeft;
		GUI.Label(pos, left, style);
		style.alignment = TextAnchor.MiddleRight;
		GUI.Label(pos, right, style);
		style.normal.background = txt;
	}

	/// <summary>
	/// Acts as a column cursor: it sets pos.width to CurrentWidth, draws with CurrentGuiStyle and
	/// moves pos.x one pixel past the column. With CurrentWidth 50 and pos.x 10, the next column
	/// starts at 61. Passing enableXOffset false keeps the cursor in place to stack items in one
	/// column.
	/// </summary>
	public static void DrawLine(ref Rect pos, string text, bool enableXOffset = true)
	{
		if ( IsHeader ) {
			text = text.SetColor(clrHeader);
		}
		pos.width = CurrentWidth;
		GUI.Label( pos, text, CurrentGuiStyle );
		if ( enableXOffset ) {
			pos.x += CurrentWidth + 1;
		}
	}

	/// <summary>
	/// Same column layout as DrawLine but with GUIStyleButton. Returns GUI.Button's result, which
	/// is true on the frame the button is clicked.
	/// </summary>
	public static bool DrawButton(ref Rect pos, string text, bool enableXOffset = true)
	{
		pos.width = CurrentWidth;
		bool res = GUI.Button( pos, text, GUIStyleButton );
		if ( enableXOffset ) {
			pos.x += CurrentWidth + 1;
		}
		return res;
	}

	/// <summary>
	/// Cached rect of the version label; an x of zero means it has not been placed yet.
	/// </summary>
	private static Rect _gameVersionRect;
	/// <summary>
	/// Draws the revision label at the top right and a Console toggle to its left. When timeScale
	/// isn't 1, the debug speed text is prepended and the rect is widened 90 px leftwards for this
	/// frame. The rect is shrunk back at the end, so the cached rect keeps its base size between
	/// frames.
	/// </summary>
	public static void DrawVersion() {
		// Places the label once, 75 px wide against the right edge of the screen as measured on
		// that first call.
		if ( MathHelper.IsFloatNull( _gameVersionRect.x ) ) {
			_gameVersionRect = new Rect( Screen.width - 75, 0f, 75f, 20f );
		}

		string strGameInfo = string.Empty;
		bool bTimeScaleOn = MathHelper.AreFloatsNotEqual( Time.timeScale, 1f );
		if ( bTimeScaleOn ) {
			strGameInfo += DebugGameTimeToString() + ", ";
			_gameVersionRect.x -= 90;
			_gameVersionRect.width += 90;
		}

		strGameInfo += "v 0." + GameHelper.SvnRevision;
		{
			// Changes the shared FontStyleHotKeyTable instance, so its other users see these font
			// settings afterwards.
			FontStyleHotKeyTable.fontSize = 16;
			FontStyleHotKeyTable.fontStyle = FontStyle.Normal;
			FontStyleHotKeyTable.alignment = TextAnchor.MiddleRight;
			GUI.Label( _gameVersionRect, strGameInfo, FontStyleHotKeyTable );
		}

		// кнопка консоли
		{
			// The button is 100 px wide and sits flush against the left edge of the label rect,
			// including the widened part when the time-scale text is shown.
			Rect rectConsoleButton = _gameVersionRect;
			rectConsoleButton.width = 100f;
			rectConsoleButton.x -= rectConsoleButton.width;

			if ( GUI.Button( rectConsoleButton, "Console" ) ) {
				Game.showCustomLog = !Game.showCustomLog;
			}
		}

		// Undoes the widening above so that the next frame starts from the base rect.
		if ( bTimeScaleOn ) {
			_gameVersionRect.x += 90;
			_gameVersionRect.width -= 90;
		}
	}

	/// <summary>
	/// Non-negative values are always clrDarkGreen. For negatives, changedValue chooses clrDarkRed2
	/// over clrCream.
	/// </summary>
	public static Color GetFractionColor(float val, bool changedValue = true) {
		if ( changedValue ) {
			return val < 0 ? clrDarkRed2 : clrDarkGreen;
		}
		return val < 0 ? clrCream : clrDarkGreen;
	}

	/// <summary>
	/// Keeps only the last '/'-separated segment: "Assets/UI/icon.png" gives "../icon.png".
	/// Backslashes are not separators, and a path ending in '/' yields "../".
	/// </summary>
	public static string GetShortPath(string path)
	{
		if (String.IsNullOrEmpty(path))
			return String.Empty;

		string[] arr = path.Split('/');
		return "../" + arr[arr.Length-1];
	}

	/// <summary>
	/// Same split as GetShortPath, without the "../" prefix.
	/// </summary>
	public static string FileNameOnly(string path)
	{
		if (String.IsNullOrEmpty(path))
			return String.Empty;

		string[] arr = path.Split('/');		
		return arr[arr.Length-1];
	}

	/// <summary>
	/// Tries the whole name as one Name entry first. If that fails, it localizes each
	/// space-separated word and rejoins them with single spaces. Underscores in the result become
	/// spaces either way.
	/// </summary>
	public static string LocalizedPersonName(this string name)
	{
		string res;
		if ( !LocalizationHelper.TryGet( name, ELCategory.Name, out res ) ) {
			string[] arr = name.Split( ' ' );
			foreach ( string s in arr ) {
				res += ( String.IsNullOrEmpty( res ) ? string.Empty : " " ) + s.Localize( ELCategory.Name );
			}
		}
		res = res.Replace( '_', ' ' );
		return res;
	}

	/// <summary>
	/// When cut, the result is exactly lenght characters: "Locomotive" with 8 gives "Locom...".
	/// Limits of 3 or less return the text uncut, since there is no room for the ellipsis. text
	/// must not be null.
	/// </summary>
	public static string CutString(string text, int lenght)
	{
		if (text.Length <= lenght || lenght <= 3)
			return text;

		return text.Substring(0, lenght - 3) + "...";
	}

	/// <summary>
	/// Returns the initial of the first word plus the last word, so "First Middle Last" gives "F.
	/// Last". A single word is returned unchanged.
	/// </summary>
	public static string GetShortPersonName(this string name)
	{
		string[] arr = name.Split(' ');
		if (arr.Length == 1)
			return name;        

		return arr[0].Substring(0,1) + ". " + arr[arr.Length-1];
	}

	/// <summary>
	/// Always stores the current time, so call it once per click. Returns true if the previous
	/// click was under 0.5 s ago: a stored 10.0 and a click at 10.3 gives true and stores 10.3. A
	/// stored 0 counts as a click at startup.
	/// </summary>
	public static bool IsDoubleClick(ref float lastTimeCllicked) {
		float prev = lastTimeCllicked;
		lastTimeCllicked = Time.realtimeSinceStartup;
		return Time.realtimeSinceStartup - prev < DoubleClickInterval;
	}

	/// <summary>
	/// Shows a fail dialog offering exit to the main menu or loading a save. isManualRestart
	/// decides whether the close button is visible while it is open.
	/// </summary>
	public static void ShowLoadGameOrLossDialog( bool isManualRestart = false ) {

		string header = "Fail".Localize(ELCategory.GameLogic);
		string loadGameLabel = "Load Game".Localize( ELCategory.GameLogic );
		string question = "Would you like to load one of the game saves?".Localize(ELCategory.GameLogic);

		// Captured by the callback below and put back only when the save/load dialog reports a
		// positive result. Other outcomes leave CloseButtonShown as set on the next line.
		bool closeButtonState = UIManager.instance.InfoDialog.CloseButtonShown;
		UIManager.instance.InfoDialog.CloseButtonShown = isManualRestart;
		UIManager.instance.InfoDialog.Show( 
			header, 
			string.Empty, 
			question, 
			"Exit Main menu".Localize( ELCategory.GameLogic ), 
			null, 
			loadGameLabel,
			( yes, value ) => {
				// A positive answer carries the pressed button in value: 2 opens the save/load
				// dialog in Load mode, and 1 ends the game to the main menu. A negative answer
				// resumes via Game.Resume(false).
				if ( yes ) {
					if ( value == 2 ) { // load
						UIManager.instance.SaveLoadDialog.Show( NUSaveLoadDialog2.EMode.Load, ( slYyes, slValue ) => {
							if ( slYyes ) {
								UIManager.instance.InfoDialog.CloseButtonShown = closeButtonState;
							}
						} );
					} else if ( value == 1 ) { // exit

						// exit to main menu 
						Game.Over( false );
					}
				} else {
					// restart					
					Game.Resume( false );
				}
			} );
	}

	/// <summary>
	/// Trims, then appends a period unless the last character is Unicode punctuation: "Done"
	/// becomes "Done.", while "Done!" and "Done..." stay as they are. Null, empty or
	/// whitespace-only input yields an empty string.
	/// </summary>
	public static string SetDotAtEndOfString( string text ) {
		if ( string.IsNullOrEmpty( text ) ) {
			return string.Empty;
		}

		text = text.Trim();

		if ( text.Length == 0 ) {
			return text;
		}

		if ( !char.IsPunctuation( text[ text.Length - 1 ] ) ) {
			return text + ".";
		}

		return text;
	}

	/// <summary>
	/// Expects six hex digits once any '#' is removed; "#102030" gives RGB 16, 32, 48 with full
	/// alpha. Characters after the sixth are ignored. Fewer than six make Substring throw, and
	/// non-hex characters make byte.Parse throw.
	/// </summary>
	public static UnityEngine.Color HexToColor(string hex) {
		hex = hex.Replace("#", string.Empty);
		byte r = byte.Parse( hex.Substring( 0, 2 ), System.Globalization.NumberStyles.HexNumber );
		byte g = byte.Parse( hex.Substring( 2, 2 ), System.Globalization.NumberStyles.HexNumber );
		byte b = byte.Parse( hex.Substring( 4, 2 ), System.Globalization.NumberStyles.HexNumber );
		return new Color32( r, g, b, 255 );
	}

	/// <summary>
	/// Each channel is scaled by 255 and truncated, not rounded, so 0.5 gives 127, written "7F".
	/// Digits are upper-case and left-padded to two, so 0.02 gives 5, written "05". Alpha is
	/// appended only when includeAlpha is set.
	/// </summary>
	public static string ColorToHex( UnityEngine.Color color, bool includeAlpha = false ) {
		string r = Convert.ToString( (ushort)( color.r * 255f ), 16 ).ToUpper();
		string g = Convert.ToString( (ushort)( color.g * 255f ), 16 ).ToUpper();
		string b = Convert.ToString( (ushort)( color.b * 255f ), 16 ).ToUpper();

		while ( r.Length < 2 ) r = "0" + r;
		while ( g.Length < 2 ) g = "0" + g;
		while ( b.Length < 2 ) b = "0" + b;
		if ( includeAlpha ) {
			string a = Convert.ToString( (ushort)( color.a * 255f ), 16 ).ToUpper();
			while ( a.Length < 2 ) a = "0" + a;
			return "#" + r + g + b + a;
		}
		return "#" + r + g + b;
	}

	/// <summary>
	/// Only a result of exactly "0" skips the sign. With format "0", -0.3 gives "0" and 2.6 gives
	/// "+3". With "0.0", -0.01 formats to "0.0", which is not "0", and comes out as "-0.0".
	/// </summary>
	public static string NumberWithSignToString( float v, string format = "0" ) {
		string s = Mathf.Abs( v ).ToString( format );
		if ( s == "0" ) {
			return s;
		}

		return v > 0 ? "+" + s : "-" + s;
	}

	/// <summary>
	/// Returns null when no Text is given, so callers must check the result.
	/// </summary>
	public static SystemLocalizeConverter FindConverterForSystemLocalize(ELCategory category, UnityEngine.UI.Text text) {
		return text != null ? new SystemLocalizeConverter(category, text) : null;
	}

	/// <summary>
	/// A width of 0, the default, keeps the current column width and changes only CurrentGuiStyle's
	/// alignment.
	/// </summary>
	public static void AlignmentLeft(int width = default(int)) {
		SetCurrentWidth(width);
		CurrentGuiStyle.alignment = TextAnchor.MiddleLeft;
	}
	public static void AlignmentRight(int width = default(int)) {
		SetCurrentWidth(width);
		CurrentGuiStyle.alignment = TextAnchor.MiddleRight;
	}
	public static void AlignmentCenter(int width = default(int)) {
		SetCurrentWidth(width);
		CurrentGuiStyle.alignment = TextAnchor.MiddleCenter;
	}
	/// <summary>
	/// Zero leaves CurrentWidth unchanged; any other value, negatives included, is stored.
	/// </summary>
	public static void SetCurrentWidth(int width = default(int)) {
		if (width == 0)
			return;
		CurrentWidth = width;
	}

	/// <summary>
	/// Clamps to 0..2, then returns the first band whose context threshold is not below the value.
	/// The thresholds must ascend from very low to high for every band to be reachable. Anything
	/// above FragilityHigh reads "very high".
	/// </summary>
	public static string FragilityToString( float val ) {
		var ctx = SpecialModifiersGUI.Context;
		val = Mathf.Clamp( val, 0, 2 );
		if ( val <= ctx.FragilityVeryLow ) {
			return "itProp very low".Localize( ELCategory.PhysUnits );
		}
		if ( val <= ctx.FragilityLow ) {
			return "itProp low".Localize( ELCategory.PhysUnits );
		}
		if ( val <= ctx.FragilityNormal ) {
			return "itProp normal".Localize( ELCategory.PhysUnits );
		}
		if ( val <= ctx.FragilityHigh ) {
			return "itProp high".Localize( ELCategory.PhysUnits );
		}
		return "itProp very high".Localize( ELCategory.PhysUnits );
	}

	/// <summary>
	/// Same banding as FragilityToString, using the flammability thresholds.
	/// </summary>
	public static string FlamabilityToString(float val) {
		var ctx = SpecialModifiersGUI.Context;
		val = Mathf.Clamp(val, 0, 2);
		if (val <= ctx.FlamabilityVeryLow) {
			return "itProp very low".Localize(ELCategory.PhysUnits);
		}
		if (val <= ctx.FlamabilityLow) {
			return "itProp low".Localize(ELCategory.PhysUnits);
		}
		if (val <= ctx.FlamabilityNormal) {
			return "itProp normal".Localize(ELCategory.PhysUnits);
		}
		if (val <= ctx.FlamabilityHigh) {
			return "itProp high".Localize(ELCategory.PhysUnits);
		}
		return "itProp very high".Localize(ELCategory.PhysUnits);
	}

	/// <summary>
	/// Fixed bands around 1: values up to 0.9 get the positive colour, values above 1.1 the
	/// negative one, and 1.0 falls in the light-gray middle.
	/// </summary>
	public static Color FlamabilityToColor(float val) {
		return val <= 0.9f ? clrPositiveDarkBG : val > 1.1f ? clrNegativeDarkBG : clrLightGray;
	}

	/// <summary>
	/// Reuses the flammability bands unchanged.
	/// </summary>
	public static Color FragilityToColor( float val ) {
		return FlamabilityToColor( val );
	}

	/// <summary>
	/// Negative bands include their upper bound and positive bands exclude it: -20 picks the
	/// -40..-20 sprite, 19 the -20..20 sprite, and 20 the 20..40 sprite. Values beyond -100 or 100
	/// fall into the end bands.
	/// </summary>
	public static Sprite GetAttitudeSprite( int attitude ) {
		var ctx = SpecialModifiersGUI.Context;
		if ( attitude <= -90 ) {
			return ctx.imgAttitude_M100_M90;
		} else if ( attitude <= -70 ) {
			return ctx.imgAttitude_M90_M70;
		} else if ( attitude <= -40 ) {
			return ctx.imgAttitude_M70_M40;
		} else if ( attitude <= -20 ) {
			return ctx.imgAttitude_M40_M20;
		} else if ( attitude < 20 ) {
			return ctx.imgAttitude_M20_20;
		} else if ( attitude < 40 ) {
			return ctx.imgAttitude_20_40;
		} else if ( attitude < 70 ) {
			return ctx.imgAttitude_40_70;
		} else if ( attitude < 90 ) {
			return ctx.imgAttitude_70_90;
		} else {
			return ctx.imgAttitude_90_100;
		}
	}

	/// <summary>
	/// Fills the context's template by replacing "$key$". Only A and D have a label here; every
	/// other key shows "?". The whole string is tinted with the context's hot-key colour.
	/// </summary>
	public static string HotKeyToString( KeyCode key ) {
		var ctx = SpecialModifiersGUI.Context;
		StringBuilder sb = new StringBuilder( ctx.hotKeyTemplateText );

		switch ( key ) {
			case KeyCode.A:
				sb.Replace( "$key$", "A" );
				break;
			case KeyCode.D:
				sb.Replace( "$key$", "D" );
				break;
			default:
				sb.Replace( "$key$", "?" );
				break;
		}

		return sb.ToString().SetColor( ctx.hotKeyColor );
	}

	/// <summary>
	/// Capped at 0.99, so 1.2 shows as 99 followed by the percent sign, never 100.
	/// </summary>
	public static string DepreciationToString( float val ) {
		val = Mathf.Clamp( val, 0f, 0.99f );
		return PercentToString( val );
	}

	/// <summary>
	/// Truncates to whole days, then shows days, whole months by integer division, or years to one
	/// decimal. MathHelper's month and year day counts are the upper limits of the first two bands.
	/// The unit words are not localized.
	/// </summary>
	public static string TimeSpanToString( TimeSpan ts ) {
		int days = (int)ts.TotalDays;
		if ( days <= MathHelper.CnvMonthToDays ) {
			return days + " day(s)";
		} else if ( days <= MathHelper.CnvYearToDays ) {
			return ( days / MathHelper.CnvMonthToDays ) + " month(s)";
		} else {
			// return years
			return ( days / (float)MathHelper.CnvYearToDays ).ToString( "0.0" ) + " year(s)";
		}
	}

	/// <summary>
	/// Lists the set buildings in a fixed order after a localized prefix. Returns empty when none
	/// of the six flags is set.
	/// </summary>
	public static string TownBuildingToString( ETownBuilding b ) {
		List<string> strList = new List<string>();

		if ( b.IsSet( ETownBuilding.Bank ) ) {
			strList.Add( "Bank".Localize( ELCategory.Tooltip ) );
		}

		if ( b.IsSet( ETownBuilding.Hospital ) ) {
			strList.Add( "Hospital".Localize( ELCategory.Tooltip ) );
		}

		if ( b.IsSet( ETownBuilding.ShopGuns ) ) {
			strList.Add( "GunShop".Localize( ELCategory.Tooltip ) );
		}

		if ( b.IsSet( ETownBuilding.ShopItems ) ) {
			strList.Add( "ClothesShop".Localize( ELCategory.Tooltip ) );
		}

		if ( b.IsSet( ETownBuilding.Haunt ) ) {
			strList.Add( "Haunt".Localize( ELCategory.Tooltip ) );
		}

		if ( b.IsSet( ETownBuilding.Drugstore ) ) {
			strList.Add( "Drugstore".Localize( ELCategory.Tooltip ) );
		}

		if ( strList.Count == 0 ) {
			return string.Empty;
		}

		StringBuilder result = new StringBuilder( "City buildings".Localize( ELCategory.GameLogic ) + ": " );
		// The separator goes only between items, so two buildings read "A, B" with no trailing
		// comma.
		for ( int i = 0, cnt = strList.Count; i < cnt; i++ ) {
			result.Append( strList[ i ] );
			if ( i < ( cnt - 1 ) ) {
				result.Append( ", " );
			}
		}

		return result.ToString();
	}

	/// <summary>
	/// Builds the highlighted localized name, then ctx.mass divided by 1000 in general number
	/// format with the tons/pcs unit, then the localized description on a new line.
	/// </summary>
	public static string GetEconomyGoodsToolTipByType( EEconomyGoodsType type ) {
		EconomyItemContext ctx = SpecialModifiersEconomy.Context.GetEconomyItemContext( type );
		StringBuilder resStr = new StringBuilder();
		resStr.Append( ctx.name.Localize( ELCategory.Items ).SetColor( ClrHighlight ) );
		resStr.Append( " (" );
		resStr.Append( (ctx.mass / 1000f ).ToString( "" ) + " " + "tons/pcs".Localize( ELCategory.PhysUnits ) );
		resStr.Append( ")" );
		resStr.Append( Environment.NewLine );
		resStr.Append( ctx.description.Localize( ELCategory.Items ) );

		return resStr.ToString();
	}

	/// <summary>
	/// Returns an empty string for an unknown uid. The " x" suffix appears only above 1, so 0 and 1
	/// both show the bare name; an empty description adds no line.
	/// </summary>
	public static string GetItemToolTip(int itemUid, int quantity = 0)
	{
		string res = string.Empty;

		ItemContext itemCtx = ItemDataBase.GetItemContext(itemUid);
		if (itemCtx != null)
		{
			StringBuilder sbTooltip = new StringBuilder();
			sbTooltip.Append(itemCtx.name.Localize(ELCategory.Items).SetColor(UIHelper.ClrHighlight));
			if (quantity > 1)
				sbTooltip.Append(" x" + quantity);
			if (!String.IsNullOrEmpty(itemCtx.description)) {
				sbTooltip.Append(Environment.NewLine);
				sbTooltip.Append(itemCtx.description.Localize(ELCategory.Items));
			}

			res = sbTooltip.ToString();
		}

		return res;
	}

	public static string MassUnitsKg(Color unitsColor = default(Color)) {
		string str = IsAmericanSystem ? "lb".Localize(ELCategory.PhysUnits) : "kg".Localize(ELCategory.PhysUnits);
		return str.SetColor( unitsColor );
	}

	/// <summary>
	/// showSuffix selects the "ton" key instead of "tons".
	/// </summary>
	public static string MassUnitsTon(Color unitsColor = default(Color), bool showSuffix = false) {
		string str = showSuffix ? "ton".Localize( ELCategory.PhysUnits ) : "tons".Localize( ELCategory.PhysUnits );
		return str.SetColor( unitsColor );
	}

	/// <summary>
	/// Converts to pounds with MathHelper.CnvKgToPound for the American system, then rounds to a
	/// whole number with the "0" format.
	/// </summary>
	public static string MassToString(float massKg, bool showDimension = true, Color unitsColor = default(Color)) {
		float val = IsAmericanSystem ? massKg * MathHelper.CnvKgToPound : massKg;
		string value = val.ToString("0");
		if (showDimension == false)
			return value;

		return value + Space + MassUnitsKg(unitsColor);
	}

	/// <summary>
	/// keepInKg returns a whole kg or pound value, grouped with the culture's separators when
	/// separator is set. Otherwise the mass is rounded and shown in tons to one decimal place.
	/// </summary>
	public static string ExtendedMassToString(float massKg, bool showDimension = true, Color unitsColor = default(Color), bool showSuffix = false, bool isCeil = false, bool keepInKg = false, bool separator = false, bool convertToLocomotiveKoeff = false ) {
		if (keepInKg) {
			string kgValue = (IsAmericanSystem ? massKg * MathHelper.CnvKgToPound : massKg).ToString(separator ? "#,0" : "0");
			return showDimension ? kgValue + Space + MassUnitsKg(unitsColor) : kgValue;
		}
		// Rounds to 100 kg before converting, so 1234 kg gives "1.2" tons. Both unit systems show
		// metric tons. convertToLocomotiveKoeff rounds to 0.1 t as the locomotive's leave check does.
		massKg = convertToLocomotiveKoeff ? MathHelper.Round(massKg * MathHelper.CnvKgToTon, 1) * MathHelper.CnvTonToKg : MathHelper.RoundIntegerPart( massKg, 100f, isCeil );
		float val = IsAmericanSystem ? massKg * 0.001f : massKg * 0.001f;
		string value = val.ToString(separator ? "#,0.0" : "0.0");
		if (showDimension == false)
			return value;
		return value + Space + MassUnitsTon(unitsColor, showSuffix);
	}

	public static string TimeUnitsSec(Color unitsColor = default(Color)) {
		string str = "s".Localize(ELCategory.PhysUnits);
		return str.SetColor( unitsColor );
	}

	/// <summary>
	/// Describes the debug time scale: 2 gives "Time: x2", 0.5 gives "Time: x1/2", and zero returns
	/// the localized pause word. The empty format string means general number formatting.
	/// </summary>
	public static string DebugGameTimeToString() {
		string s;
		if ( Time.timeScale >= 1f ) {
			s = Time.timeScale.ToString( "" );
		} else if ( MathHelper.IsNotZero( Time.timeScale ) ) {
			s = "1/" + ( 1f/Time.timeScale ).ToString( "" );
		} else {
			return "PAUSE".Localize(ELCategory.GameLogic);
		}
		return "Time: x" + s;
	}

	/// <summary>
	/// Up to two decimals, with trailing zeros dropped: 1.5 gives "1.5" and 2 gives "2".
	/// </summary>
	public static string TimeToStringAdv( this float sec, bool showDimension = true, Color unitsColor = default( Color ) ) {
		return TimeToString( sec, "##0.##", showDimension, unitsColor );
	}

	public static string TimeToString(this float sec, bool showDimension = true, Color unitsColor = default(Color)) {
		return TimeToString(sec, "0", showDimension, unitsColor);
	}

	public static string TimeToString( float sec, string format, bool showDimension = true, Color unitsColor = default( Color ) ) {
		string val = sec.ToString( format );
		if ( showDimension == false ) {
			return val;
		}

		return val + Space + TimeUnitsSec( unitsColor );
	}

	/// <summary>
	/// The metric system gets 24-hour "HH:MM"; any other setting gets a 12-hour clock that
	/// subtracts 12 from later hours. So 15:05 gives "03:05 pm" and 12:30 gives "12:30 pm". Only
	/// the Hours and Minutes parts of ts are read, so whole days are ignored.
	/// </summary>
	public static string HoursToString( TimeSpan ts, bool ampm = true ) {
		int hours = ts.Hours;
		int minutes = ts.Minutes;
		if ( Options.UnitsSystem == EUnitsSystem.Metric ) {
			return hours.ToString( "D2" ) + ":" + minutes.ToString( "D2" );
		}

		bool isPM = hours >= 12;
		hours = hours > 12 ? hours - 12 : hours;
		return hours.ToString( "D2" ) + ":" + minutes.ToString( "D2" ) + ( ampm ? ( isPM ? " pm" : " am" ) : string.Empty );
	}

	/// <summary>
	/// Tests for the American system itself, whereas HoursToString(TimeSpan) uses the 12-hour clock
	/// for any non-metric setting.
	/// </summary>
	public static string AMPM( TimeSpan ts ) {
		if ( Options.UnitsSystem != EUnitsSystem.American ) {
			return string.Empty;
		}

		bool isPM = ts.Hours >= 12;
		return isPM ? "pm" : "am";
	}


	/// <summary>
	/// The fraction becomes minutes by truncation, so 7.99 gives 59 minutes. TimeSpan moves 24
	/// hours into its day part, so 25.5 shows as 01:30.
	/// </summary>
	public static string HoursToString(float hour) {
		// 7.5 hours = 7 hours, 30 minutes 
		int hours = (int)hour;
		int minutes = (int)( (hour - (int)hour) * 60f );
		return HoursToString( new TimeSpan( 0, hours, minutes, 0 ), true );
	}

	public static string DaysToString(float days, bool showDimension = true, Color unitsColor = default(Color)) {
		string value = days.ToString("0");
		if (showDimension == false)
			return value;

		return value + Space + "day(s)".Localize(ELCategory.PhysUnits).SetColor( unitsColor );
	}

	public static string HoursShortToString( float hours ) {
		return DaysHoursShortToString( hours/MathHelper.CnvDaysToHours );
	}

	/// <summary>
	/// Whole days by floor; hours are the remaining fraction times CnvDaysToHours, rounded by
	/// Convert.ToInt32. The day part and its comma appear only when non-zero, while hours always
	/// show, even when zero.
	/// </summary>
	public static string DaysHoursShortToString(float days) {
		float d = (float)Mathf.Floor(days);
		int h = Convert.ToInt32((days - d) * MathHelper.CnvDaysToHours);

		StringBuilder sb = new StringBuilder();
		bool bFlag = false;
		if (d != 0) {
			sb.Append(d + Space + "dd".Localize( ELCategory.PhysUnits ) );
			bFlag = true;
		}
		if (bFlag) {
			sb.Append(", ");
		}
		sb.Append(h + Space + "hh".Localize(ELCategory.PhysUnits));
		return sb.ToString();
	}

	/// <summary>
	/// Splits days into whole days, hours and minutes, each truncated, and joins up to values
	/// non-zero parts, largest first. Zero parts don't use up the count: 1.75 days gives a day and
	/// 18 hours with values 2, but only the day with values 1. With values 1, 0.5 days still shows
	/// its 12 hours.
	/// </summary>
	public static string DaysHoursToString( this float days, int values = 2 ) {

		int d = (int)(days);
		float j = (days - d) * 24f;
		int h = (int)j;
		int m = (int)( (j - h) * 60f );

		string strDay = string.Empty;
		if ( d > 0 ) {
			// The last digit of the count (InspectorSpaceValue is 10) picks the key. A 1 gives
			// "days1" for counts under 10, or above 20 when the language has complex plurals.
			// Digits 2–4 give "days2" under 10 or above 20, and everything else gives "days5". So
			// 3 gives days2, 12 gives days5, and 21 gives days1 only with ComplexPlural.
			int rangedDays = d - d/InspectorSpaceValue*InspectorSpaceValue;
			strDay = d + Space + ( rangedDays == 1 && ( d < InspectorSpaceValue || d > 20 && LocalizationHelper.ComplexPlural ) ? "days1" : ( rangedDays > 1 && rangedDays < 5 && ( d < InspectorSpaceValue || d > 20 ) ? "days2" : "days5" ) ).Localize( ELCategory.PhysUnits );
		}

		string strHour = string.Empty;
		if ( h > 0 ) {
			int rangedHours = h - h/InspectorSpaceValue*InspectorSpaceValue;
			// Same plural rule as for days; a leading space is added only when a day part comes
			// first.
			strHour = ( d > 0 ? Space : string.Empty ) + h + Space + ( rangedHours == 1 && ( h < InspectorSpaceValue || h > 20 && LocalizationHelper.ComplexPlural ) ? "hours1" : ( rangedHours > 1 && rangedHours < 5 && ( h < InspectorSpaceValue || h > 20 ) ? "hours2" : "hours5" ) ).Localize( ELCategory.PhysUnits );
		}

		string strMin = string.Empty;
		if ( m > 0 ) {
			int rangedMinutes = m - m/InspectorSpaceValue*InspectorSpaceValue;
			// Minutes use the same plural rule and always begin with Space.
			strMin = Space + m + Space + ( rangedMinutes == 1 && ( m < InspectorSpaceValue || m > 20 && LocalizationHelper.ComplexPlural ) ? "minutes1" : ( rangedMinutes > 1 && rangedMinutes < 5 && ( m < InspectorSpaceValue || m > 20 ) ? "minutes2" : "minutes5" ) ).Localize( ELCategory.PhysUnits );
		}

		string res = string.Empty;
		// values counts down as parts are added. The day part itself is added whenever it is
		// non-zero.
		if ( d > 0 ) {
			res += strDay;
			--values;
		}
		if ( h > 0 && values > 0 ) {
			res += strHour;
			--values;
		}
		if ( m > 0 && values > 0 ) {
			res += strMin;
		}

		return res;
	}

	/// <summary>
	/// Japanese gives year, month number and day, each followed by a localized unit key. German
	/// gives "dd. Month yyyy". Otherwise American units give "Month dd, yyyy" and any other system
	/// "dd Month yyyy". The day is zero-padded in every form.
	/// </summary>
	public static string DateToString(this DateTime dateTime) {

		string strDay = dateTime.ToString("dd");
		string strMonth = LocalizationHelper.MonthToString(dateTime);
		string strYear = dateTime.ToString("yyyy");

		if (LocalizationHelper.Language() == ELLanguage.Japanese) {
			StringBuilder sb = new StringBuilder();
			sb.Append(strYear);
			sb.Append("yy".Localize(ELCategory.PhysUnits));
			sb.Append(dateTime.Month);
			sb.Append("month_jp".Localize(ELCategory.PhysUnits));
			sb.Append(strDay);
			sb.Append("dd".Localize(ELCategory.PhysUnits));
			return sb.ToString();
		}
		if (LocalizationHelper.Language() == ELLanguage.German) {
			return String.Format("{0}. {1} {2}", strDay, strMonth, strYear);
		}
		return IsAmericanSystem ? String.Format("{1} {0}, {2}", strDay, strMonth, strYear) : String.Format("{0} {1} {2}", strDay, strMonth, strYear);
	}

	/// <summary>
	/// Same day-and-month ordering rule as DateToString but without the year, followed by the clock
	/// time from HoursToString(TimeSpan).
	/// </summary>
	public static string DayOfMonthAndTimeToString( DateTime dateTime ) {
		string strDay = dateTime.ToString( "dd" );
		string strMonth = LocalizationHelper.MonthToString( dateTime );
		string strTime = HoursToString( dateTime.TimeOfDay, true );

		return IsAmericanSystem ? String.Format( "{1} {0}, {2}", strDay, strMonth, strTime ) : String.Format( "{0} {1}, {2}", strDay, strMonth, strTime );
	}

	/// <summary>
	/// English, Chinese and Japanese use the American culture with "$" before the number. Russian
	/// and Ukrainian use the east-European culture, and every other language the German one; these
	/// two put "$" after the number. The sign is added by hand to the absolute amount, so the
	/// culture's negative patterns never apply. For -1234.6 in English: 1234.6 rounds to 1235, "C0"
	/// gives "1,235", and the result is "-$1,235".
	/// </summary>
	public static string MoneyToString( this float val, bool showCurrencySign = true, bool showPlus = false, bool showCents = false ) {
		System.Globalization.CultureInfo culture;
		ELLanguage lang = LocalizationHelper.Language();
		bool preSign = false;
		if ( lang == ELLanguage.English || lang == ELLanguage.ChineseSimplified || lang == ELLanguage.ChineseTraditional || lang == ELLanguage.Japanese ) {
			culture = cultureInfoAmerican;
			preSign = true;
		} else if ( lang == ELLanguage.Russian || lang == ELLanguage.Ukrainian ) {
			culture = cultureInfoEastEuro;
		} else {
			culture = cultureInfoEuropean;
		}

		float v = Mathf.Abs( val );

		string sign;
		if ( val < 0 ) {
			sign = "-";
		} else if ( showPlus ) {
			sign = "+";
		} else {
			sign = String.Empty;
		}

		// Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. The Trim then
		// drops ordinary spaces left at either end, such as one the culture's pattern put beside
		// the blanked currency symbol.
		string mtsCurr = String.Format( culture, "{0:C0}", Convert.ToInt32( v ) );
		mtsCurr = mtsCurr.Trim( ' ' );

		if ( showCurrencySign == false ) {
			return sign + mtsCurr;
		}

		// Under the money test flag, the context's spacing symbol separates "$" from the digits;
		// otherwise they touch.
		string s = SpecialModifiersDebugFlags.Context.testMoneyFormat ? SpecialModifiersGUI.Context.moneySpacingSymbol : string.Empty;
		return preSign ? sign + "$" + s + mtsCurr : sign + mtsCurr + s + "$";
	}

	/// <summary>
	/// Passes the absolute value, so negative amounts print without a minus sign.
	/// </summary>
	public static string MoneyWithCentsToString( float val, bool showCurrencySign = true ) {
		return MoneyToString( Mathf.Abs( val ), showCurrencySign, false, true );
	}

	/// <summary>
	/// Negatives get "-", and every other amount gets "+", including zero.
	/// </summary>
	public static string MoneyToStringWithSign( this float val, bool showCurrencySign = true ) {
		return MoneyToString( val, showCurrencySign, true );
	}

	public static string SpeedUnitsMpS(Color unitsColor = default(Color)) {
		string str = IsAmericanSystem ? "ft/s".Localize(ELCategory.PhysUnits) : "m/s".Localize(ELCategory.PhysUnits);
		return str.SetColor( unitsColor );
	}

	public static string SpeedUnitsKMpH(Color unitsColor = default(Color)) {
		string str = IsAmericanSystem ? "mph".Localize(ELCategory.PhysUnits) : "km/h".Localize(ELCategory.PhysUnits);
		return str.SetColor( unitsColor );
	}

	/// <summary>
	/// Metres per second, or feet per second via CnvMeterToFoot for the American system, rounded to
	/// a whole number.
	/// </summary>
	public static string SpeedToString(float meterPerSec, bool showDimension = true, Color unitsColor = default(Color)) {
		float val = IsAmericanSystem ? meterPerSec * MathHelper.CnvMeterToFoot : meterPerSec;
		string value = val.ToString("0");
		if (showDimension == false)
			return value;
		
		return value + Space + SpeedUnitsMpS(unitsColor);
	}

	/// <summary>
	/// Converts to km/h or mph with MathHelper factors and shows one decimal.
	/// </summary>
	public static string ExtendedSpeedToString(float meterPerSec, bool showDimension = true, Color unitsColor = default(Color)) {
		float val = IsAmericanSystem ? meterPerSec * MathHelper.CnvMeterPerSecToMilePerHour : meterPerSec * MathHelper.CnvMeterPerSecToKmPerHour;
		string value = val.ToString("0.0");
		if (showDimension == false)
			return value;
		return value + Space + SpeedUnitsKMpH(unitsColor);
	}

	private static string DistanceUnitsM(Color unitsColor = default(Color)) {
		string str = IsAmericanSystem ? "ft".Localize(ELCategory.PhysUnits) : "m".Localize(ELCategory.PhysUnits);
		return str.SetColor( unitsColor );
	}

	private static string DistanceUnitsKM(Color unitsColor = default(Color)) {
		string str = IsAmericanSystem ? "mile".Localize(ELCategory.PhysUnits) : "km".Localize(ELCategory.PhysUnits);
		return str.SetColor( unitsColor );
	}

	/// <summary>
	/// The "#####.##" format drops leading zeros, so 0.5 gives ".5" and 0 gives an empty string; up
	/// to two decimals show. No Space goes before the unit here, unlike most formatters.
	/// </summary>
	public static string DistanceToString(this float distMeter, bool showDimension = true, Color unitsColor = default(Color)) {
		float val = IsAmericanSystem ? distMeter * MathHelper.CnvMeterToFoot : distMeter;
		string value = val.ToString("#####.##");
		if (showDimension == false)
			return value;
		return value + DistanceUnitsM(unitsColor);
	}

	/// <summary>
	/// As DistanceToString but with a caller-chosen format, likewise with no space before the unit.
	/// </summary>
	public static string DistanceToStringFormat(float distMeter, string format, bool showDimension = true, Color unitsColor = default(Color)) {
		float val = IsAmericanSystem ? distMeter * MathHelper.CnvMeterToFoot : distMeter;
		string value = val.ToString(format);
		if (showDimension == false)
			return value;
		return value + DistanceUnitsM(unitsColor);
	}

	/// <summary>
	/// Uses the float's default ToString, so fractions print in full.
	/// </summary>
	public static string HealthPointsToString( float hp ) {
		return hp + " " + "health points".Localize( ELCategory.UGUI );
	}

	public static string HitPointsToString( float hp ) {
		return hp + " " + "hit points".Localize( ELCategory.UGUI );
	}

	/// <summary>
	/// "F" uses the culture's default decimals, so 1.5 shows "1.50" under en-US.
	/// </summary>
	public static string HealSpeedToString( float healingSpeed ) {
		return healingSpeed.ToString( "F" ) + " " + "hp/s".Localize( ELCategory.UGUI );
	}

	public static string HealHoursSpeedToString( float healingSpeed, string format = "F" ) {
		return healingSpeed.ToString( format ) + " " + "hp/hour".Localize( ELCategory.UGUI );
	}

	/// <summary>
	/// Kilometres, or miles for the American system, rounded to a whole number.
	/// </summary>
	public static string ExtendedDistanceToString(float distMeter, bool showDimension = true, Color unitsColor = default(Color)) {
		float val = IsAmericanSystem ? distMeter * MathHelper.CnvMeterToMile : distMeter * MathHelper.CnvMeterToKm;
		string value = val.ToString("0");
		if (showDimension == false)
			return value;
		return value + Space + DistanceUnitsKM(unitsColor);
	}

	/// <summary>
	/// Takes miles, converts them to metres, and then to yards for the American system. Negative
	/// results become 0, because Mathf.Clamp raises a value below its minimum before testing the
	/// maximum. Positive values go through RoundIntegerPart with step 5 and its ceiling flag set.
	/// </summary>
	public static string ExtendedDistanceToString2(float distMiles) {
		float dist = distMiles * MathHelper.CnvMileToMeter;
		float val = IsAmericanSystem ? dist * MathHelper.CnvMeterToYard : dist;

		val = Mathf.Clamp( val, 0f, val );

		if ( val > 0f ) {
			val = MathHelper.RoundIntegerPart( val, 5f, true );
		}

		string value = val.ToString( "0" );
		return IsAmericanSystem
			? value + Space + "yd".Localize( ELCategory.PhysUnits )
			: value + Space + "m".Localize( ELCategory.PhysUnits );
	}

	public static string CoalConsumptionUnits(Color unitsColor = default(Color)) {
		string str;
		if (IsAmericanSystem) {
			str = "t/100 mi".Localize(ELCategory.PhysUnits);
		}
		else {
			str = "t/100 km".Localize(ELCategory.PhysUnits);
		}
		return str.SetColor( unitsColor );
	}

	/// <summary>
	/// Dividing by the metre-to-kilometre factor gives kilograms per kilometre (or per mile); times
	/// 100 units and divided by 1000 kg per ton gives the 0.1 factor, i.e. tons per 100 units. A
	/// magnitude of 0.1 or less returns an empty string, hiding negligible consumption.
	/// </summary>
	public static string CoalConsumptionToString(float kgPerMeter, bool showDimension = true, Color unitsColor = default(Color), string format = "0.0") {
		float val = IsAmericanSystem ? kgPerMeter / MathHelper.CnvMeterToMile * 0.1f : kgPerMeter / MathHelper.CnvMeterToKm * 0.1f;
		if ( Mathf.Abs( val ) <= 0.1f ) {
			return string.Empty;
		}
		string value = val.ToString(format);
		if (showDimension == false)
			return value;
		return value + Space + CoalConsumptionUnits(unitsColor);
	}

	public static string PowerUnits(Color unitsColor = default(Color)) {
		string str = "hp".Localize(ELCategory.PhysUnits);
		return str.SetColor( unitsColor );
	}

	/// <summary>
	/// No unit conversion: the value is shown as given, rounded to a whole number, with the "hp"
	/// unit.
	/// </summary>
	public static string PowerToString(float power, bool showDimension = true, Color unitsColor = default(Color)) {
		string value = power.ToString("0");
		if (showDimension == false)
			return value;
		return value + Space + PowerUnits(unitsColor);
	}

	/// <summary>
	/// val is a fraction: 0.256 gives "26", then Space, then "%".
	/// </summary>
	public static string PercentToString(this float val, bool showDimension = true) {
		string value = (val*100f).ToString("0");
		if (showDimension == false)
			return value;
		return value + Space + "%";
	}

	/// <summary>
	/// Takes a value already in percent and appends "%" with no space.
	/// </summary>
	public static string IntPercentToString( int val, bool showDimension = true ) {
		return val + "%";
	}

	/// <summary>
	/// Like PercentToString but with a caller format and no space before "%": 0.1234 with "F" gives
	/// "12.34%" under en-US.
	/// </summary>
	public static string PercentToStringFormat( this float val, string format = "F", bool showDimension = true ) {
		string value = ( val * 100f ).ToString( format );
		if ( showDimension == false )
			return value;
		return value + "%";
	}
	public static string PercentToStringAdv(float val, bool showDimension = true) {
		string value = (val*100f).ToString("F");
		if (showDimension == false)
			return value;
		return value + "%";
	}

	/// <summary>
	/// "P1" multiplies by 100 and shows one decimal, with the percent sign placed by the current
	/// culture; 0.055 shows as 5.5 with the sign.
	/// </summary>
	public static string BankPercentToString(float val, bool showDimension = true) {
		string value = val.ToString("P1");
		if (showDimension == false)
			return value;
		return value + Space + "per annum".Localize(ELCategory.PhysUnits);
	}

	public static string BankPercentPerMonthToString(float val, bool showDimension = true) {
		string value = val.ToString("P1");
		if (showDimension == false)
			return value;
		return value + Space + "per month".Localize(ELCategory.PhysUnits);
	}

	/// <summary>
	/// Scale from the clamped -1..1 durability to the displayed number: 0.35 shows as 3.5.
	/// </summary>
	public static float carriageDurabilityUIRate = 10;
	public static string DurabilityToString( float val ) {
		return ( Mathf.Clamp( val, -1f, 1f ) * carriageDurabilityUIRate ).ToString();
	}

	#region Styles

	/// <summary>
	/// Backing field for the style DrawLine uses; null means the default is rebuilt on the next
	/// read.
	/// </summary>
	private static GUIStyle _currStyle;
	/// <summary>
	/// Callers may swap in another style; assigning null restores the built-in default on the next
	/// read. The Alignment helpers change whichever style is current at the time.
	/// </summary>
	public static GUIStyle CurrentGuiStyle {
		get {
			if (_currStyle != null)
				return _currStyle;

			_currStyle = new GUIStyle {
				fontSize = 14,
				fontStyle = FontStyle.Bold,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(new Color( 0, 0, 0.1f, 1f))
					 }
			};

			return _currStyle;
		}
		set {
			_currStyle = value;
		}
	}

	/// <summary>
	/// Each NPC style is built once per colour through GetNpcStyle and then cached.
	/// </summary>
	private static GUIStyle _guiStyleNpcGray;
	public static GUIStyle GUIStyleNpcGray {
		get { return _guiStyleNpcGray ?? (_guiStyleNpcGray = GetNpcStyle(Color.gray));}
	}

	private static GUIStyle _guiStyleNpcRed;
	public static GUIStyle GUIStyleNpcRed {
		get { return _guiStyleNpcRed ?? (_guiStyleNpcRed = GetNpcStyle(Color.red));}
	}

	private static GUIStyle _guiStyleNpcGreen;
	public static GUIStyle GUIStyleNpcGreen {
		get { return _guiStyleNpcGreen ?? (_guiStyleNpcGreen = GetNpcStyle(Color.green));}
	}

	private static GUIStyle _guiStyleNodeTown;
	public static GUIStyle GUIStyleNodeTown {
		get {
			if (_guiStyleNodeTown != null)
				return _guiStyleNodeTown;

			// The node styles use InspectorSpaceValue (10) as their font size, together with the
			// negative shared border.
			_guiStyleNodeTown = new GUIStyle {
				fontSize = InspectorSpaceValue,
				fontStyle = FontStyle.Bold,
				border = rectOffset,
				normal = {
						 textColor = Color.black,
						 background = CreateTexture(new Color( 0, 0.7f, 0, 1f))
					 }
			};

			return _guiStyleNodeTown;
		}
	}

	private static GUIStyle _guiStyleNodeEmpty;
	public static GUIStyle GUIStyleNodeEmpty {
		get {
			if (_guiStyleNodeEmpty != null)
				return _guiStyleNodeEmpty;

			_guiStyleNodeEmpty = new GUIStyle {
				normal = {
						 textColor = new Color(0.8f, 0.8f, 0.8f, 1f) ,
					 },
				fontSize = InspectorSpaceValue,
				fontStyle = FontStyle.Bold,
				border = rectOffset,
			};
			_guiStyleNodeEmpty.normal.background = CreateTexture(new Color(0, 0, 0.3f, 1f));

			return _guiStyleNodeEmpty;
		}
	}

	private static GUIStyle _fontStyleHotKeyTable;
	public static GUIStyle FontStyleHotKeyTable {
		get {
			if (_fontStyleHotKeyTable != null)
				return _fontStyleHotKeyTable;

			// Background is clrPanel_F1_bg, half-transparent black; DrawVersion later rewrites
			// this instance's font size, style and alignment.
			_fontStyleHotKeyTable = new GUIStyle {
				normal = {
						 textColor = Color.yellow,
						 background =  CreateTexture(clrPanel_F1_bg)
					 },
				border = rectOffset
			};

			return _fontStyleHotKeyTable;
		}
	}

	private static GUIStyle _guiStyleFontEmptyBg;
	public static GUIStyle GUIStyleFontEmptyBg {
		get {
			if (_guiStyleFontEmptyBg != null)
				return _guiStyleFontEmptyBg;

			_guiStyleFontEmptyBg = new GUIStyle {
				fontSize = 16,
				fontStyle = FontStyle.Bold,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(Color.clear)
					 }
			};
			return _guiStyleFontEmptyBg;
		}
	}

	private static GUIStyle _guiStyleFont;
	public static GUIStyle GUIStyleFont {
		get {
			if (_guiStyleFont != null)
				return _guiStyleFont;

			_guiStyleFont = new GUIStyle {
				fontSize = 16,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(GetColor(20, 34, 52, 220))
					 }
			};
			return _guiStyleFont;
		}
	}

	private static GUIStyle _guiStyleIndians;
	public static GUIStyle GUIStyleIndians {
		get {
			if (_guiStyleIndians != null)
				return _guiStyleIndians;

			// The faction debug styles take their colour from the context only on first read;
			// later context changes do not recolour them.
			_guiStyleIndians = new GUIStyle {
				fontSize = 14,
				fontStyle =  FontStyle.Bold,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(SpecialModifiersGUI.Context.clrDbgIndian)
					 }
			};
			return _guiStyleIndians;
		}
	}

	private static GUIStyle _guiStyleBandits;
	public static GUIStyle GUIStyleBandits {
		get {
			if (_guiStyleBandits != null)
				return _guiStyleBandits;

			_guiStyleBandits = new GUIStyle {
				fontSize = 14,
				fontStyle =  FontStyle.Bold,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(SpecialModifiersGUI.Context.clrDbgBandits)
					 }
			};
			return _guiStyleBandits;
		}
	}

	private static GUIStyle _guiStyleArmy;
	public static GUIStyle GUIStyleArmy {
		get {
			if (_guiStyleArmy != null)
				return _guiStyleArmy;

			_guiStyleArmy = new GUIStyle {
				fontSize = 14,
				fontStyle =  FontStyle.Bold,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(SpecialModifiersGUI.Context.clrDbgArmy)
					 }
			};
			return _guiStyleArmy;
		}
	}

	private static GUIStyle _guiStyleCivilian;
	public static GUIStyle GUIStyleCivilian {
		get {
			if (_guiStyleCivilian != null)
				return _guiStyleCivilian;

			_guiStyleCivilian = new GUIStyle {
				fontSize = 14,
				fontStyle =  FontStyle.Bold,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(SpecialModifiersGUI.Context.clrDbgCivilian)
					 }
			};
			return _guiStyleCivilian;
		}
	}

	private static GUIStyle _guiStyleFontBold;
	public static GUIStyle GUIStyleFontBold {
		get {
			if (_guiStyleFontBold != null)
				return _guiStyleFontBold;

			_guiStyleFontBold = new GUIStyle {
				fontSize = 14,
				fontStyle = FontStyle.Bold,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(new Color( 0, 0, 0.1f, 1f))
					 }
			};
			return _guiStyleFontBold;
		}
	}

	private static GUIStyle _guiStyleFontBold2;
	public static GUIStyle GUIStyleFontBold2 {
		get {
			if (_guiStyleFontBold2 != null)
				return _guiStyleFontBold2;

			_guiStyleFontBold2 = new GUIStyle {
				fontSize = 14,
				fontStyle = FontStyle.Bold,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(new Color( 0.2f, 0.2f, 0.2f, 1f))
					 }
			};
			return _guiStyleFontBold2;
		}
	}

	private static GUIStyle _guiStyleFontBoldRed;
	public static GUIStyle GUIStyleFontBoldRed {
		get {
			if (_guiStyleFontBoldRed != null)
				return _guiStyleFontBoldRed;

			_guiStyleFontBoldRed = new GUIStyle {
				fontSize = 14,
				fontStyle = FontStyle.Bold,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(new Color( 0.6f, 0f, 0f, 0.8f))
					 }
			};
			return _guiStyleFontBoldRed;
		}
	}

	private static GUIStyle _guiStyleFontMonoEmptyBg;
	public static GUIStyle GUIStyleFontMonoEmptyBg {
		get {
			if (_guiStyleFontMonoEmptyBg != null)
				return _guiStyleFontMonoEmptyBg;

			_guiStyleFontMonoEmptyBg = new GUIStyle {
				font = Resources.Load(PathFontDejavuSansMono) as Font,
				fontSize = 16,
				alignment = TextAnchor.MiddleLeft,
				normal = {
						 textColor = Color.white,
						 background = CreateTexture(new Color(0.2f, 0.2f, 0.2f, 1f))
					 }
			};
			return _guiStyleFontMonoEmptyBg;
		}
	}

	/// <summary>
	/// Every call creates a new style and texture; the cached properties above call it once per
	/// colour.
	/// </summary>
	private static GUIStyle GetNpcStyle( Color bgColor ) {
		GUIStyle style = new GUIStyle {
			normal = {
						 textColor = Color.black,
						 background = CreateTexture(bgColor)
					 },
			fontSize = 12,
			fontStyle = FontStyle.Bold,
			border = rectOffset
		};
		return style;
	}

	private static GUIStyle _guiStyleHeaderText;
	public static GUIStyle GUIStyleHeaderText {
		get {
			if (_guiStyleHeaderText != null)
				return _guiStyleHeaderText;

			_guiStyleHeaderText = new GUIStyle {
				normal = {
						 textColor = clrLightGray
					 },
				fontSize = 20,
				fontStyle = FontStyle.Bold,
				alignment = TextAnchor.MiddleCenter
			};
			return _guiStyleHeaderText;
		}
	}

	private static GUIStyle _guiStyleButton;
	public static GUIStyle GUIStyleButton {
		get {
			if (_guiStyleButton != null)
				return _guiStyleButton;

			// Copies the current skin's button, so the first read must happen while GUI.skin is
			// available, i.e. inside OnGUI. The copy then keeps that skin's look.
			_guiStyleButton = new GUIStyle(GUI.skin.button);
			_guiStyleButton.fontStyle = FontStyle.Bold;
			_guiStyleButton.fontSize = 16;

			return _guiStyleButton;
		}
	}

	private static GUIStyle _guiStyleSimpleButton;
	public static GUIStyle GUISimpleStyleButton {
		get {
			if (_guiStyleSimpleButton != null)
				return _guiStyleSimpleButton;

			_guiStyleSimpleButton = new GUIStyle(GUI.skin.button);
			_guiStyleSimpleButton.fontStyle = FontStyle.Bold;
			_guiStyleSimpleButton.fontSize = 14;

			return _guiStyleSimpleButton;
		}
	}

	private static GUIStyle _guiStyleBox;
	public static GUIStyle GUIStyleBox {
		get {
			if (_guiStyleBox == null) {
				_guiStyleBox = new GUIStyle(GUI.skin.box);
				_guiStyleBox.fontStyle = FontStyle.Bold;
				_guiStyleBox.fontSize = 18;
			}
			return _guiStyleBox;
		}
	}

	private static GUIStyle _guiSimpleStyleBox;
	public static GUIStyle GUISimpleStyleBox {
		get {
			if (_guiSimpleStyleBox == null) {
				_guiSimpleStyleBox = new GUIStyle(GUI.skin.box);
				_guiSimpleStyleBox.fontStyle = FontStyle.Bold;
				_guiSimpleStyleBox.fontSize = 14;
			}
			return _guiSimpleStyleBox;
		}
	}

	/// <summary>
	/// Makes a 10×10 texture (InspectorSpaceValue) and fills it through the SetColor extension for
	/// use as a style background.
	/// </summary>
	private static UnityEngine.Texture2D CreateTexture(Color clr) {
		UnityEngine.Texture2D txt = new Texture2D( InspectorSpaceValue, InspectorSpaceValue );
		txt.SetColor( clr );
		return txt;
	}

	/// <summary>
	/// Static readonly initializers run before the static constructor body, so this offset is ready
	/// before any style property reads it.
	/// </summary>
	private static readonly RectOffset rectOffset = new RectOffset( border, border, border, border );

	#endregion
}
