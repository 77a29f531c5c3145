/*
 * In-game bug report form toggled with F12. Enable pauses the game and requests a screenshot,
 * which OnPostRender captures after the camera renders. OnGUI draws the subject, description and
 * screenshot controls. On Report it attaches the JPEG screenshot and a zip of the persistent data
 * folder, copies the Unity log into the logs folder, and hands the report to the submitter with a
 * logging callback. Closing the form by Report or Cancel resumes the game if Enable paused it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class ReportManager : MonoBehaviour
{
	public struct Attachment
	{
		public MemoryStream stream;
		public string fileName;
		public string contentType;
	}

	public class Report
	{
		public string subject;
		public string description;
		/// <summary>
		/// Readonly list kept for the report's whole life; Reset clears it rather than replacing
		/// it.
		/// </summary>
		public readonly List<Attachment> attachments = new List<Attachment>();
		
		public Report()
		{
			this.Reset();
		}

		public void Reset()
		{
			this.description = String.Empty;
			this.subject = String.Empty;
			this.attachments.Clear();
		}
	}

	private const string ScreenshotFileName = "screenshot.jpg"; 
	
	private int _width;
	private int _height;
	private bool _enabled;
	private Report _report;
	private Texture2D _screenshot;
	private bool _doScreenshot;
	private Jira _jira = new Jira();
	private bool _restorePause;
	private static readonly string SrcLogPath = Application.dataPath + "/output_log.txt";
	private static readonly string DstLogPath = DefaultConstants.LogsFolder + "/unity_log.txt";
	private bool _attachScreenshot = true;

	protected void Start()
	{
		this._width = Screen.width;
		this._height = Screen.height;
		
		this._report = new Report();
		// Enable only acts while IsProcessing is true, so this lets the first F12 press open the
		// form.
		this._jira.IsProcessing = true;
	}

	private Texture2D Screenshot()
	{
		// Reads the whole screen at the size cached in Start or OnGUI; it needs the frame already
		// rendered, which is why OnPostRender calls it.
		Texture2D screenshot = new Texture2D( this._width, this._height, TextureFormat.RGB24, false );
		screenshot.ReadPixels( new Rect( 0, 0, this._width, this._height ), 0, 0 );
		screenshot.Apply();
		return screenshot;
	}

	public void Enable()
	{
		if ( this._jira.IsProcessing )
		{
			// Each toggle clears the previous report and screenshot and starts with a new
			// submitter.
			this.Reset();
			this._jira = new Jira();
			this._enabled = ! this._enabled;
			
			if ( this._enabled )
			{
				this._doScreenshot = true;
			
				// Only a pause made here is undone later; a game that was already paused stays
				// paused.
				if ( ! Game.IsPaused )
				{
					this._restorePause = true;
					Game.Pause();
				}
			}
		}
	}

	protected void OnPostRender()
	{
		// Create Screenshot
		if ( this._doScreenshot )
		{
			this._screenshot = this.Screenshot();
			this._doScreenshot = false;
		}
	}

	private const float Indent = 22.0f;

	private static bool Toogle( Rect rect, string label, bool state )
	{
		GUI.Label( rect, label );
		// The checkbox sits two thirds of the width to the right: 342 / 1.5 = 228.
		rect.x += rect.width / 1.5f;
		return GUI.Toggle( rect, state, string.Empty );
	}

	private static string TextField( Rect rect, string label, string text )
	{
		GUI.Label( rect, label );
		// The field starts a third of width plus indent over: (320 + 22) / 3 = 114.
		rect.x += (rect.width + Indent) / 3.0f;
		return GUI.TextField( rect, text );
	}

	private static string TextArea( Rect rect, int width, string label, string text )
	{ 
		GUI.Label( rect, label ); 
		rect.x += rect.width / 3.0f; 
		rect.width = width;
		return GUI.TextArea( rect, text );
	}

	protected void Update()
	{
		if ( Input.GetKeyDown( KeyCode.F12) )
		{ 
			this.Enable();
		}
	}

	protected void OnGUI()
	{
		if ( !this._enabled )
		{
			return;
		}
		
		if ( Screen.width != this._width || Screen.height != this._height )
		{
			this._width = Screen.width;
			this._height = Screen.height;
		}

		const float WindowWidth = 500.0f;
		const float WindowHeight = 500.0f;
		const float ScreenshotAspectRatio = 1;
		
		// Keeps the screen's aspect at 180 high: 1920x1080 gives 320 wide.
		float ScreenshotWidth = 180.0f * ScreenshotAspectRatio * Screen.width / Screen.height;
		const float ScreenshotHeight = 1 * 180;
		
		float height = 0;

		GUI.depth = 0;

		GUI.BeginGroup( new Rect( ( this._width - WindowWidth ) / 2.0f, 100.0f, WindowWidth, WindowHeight ) );

		GUI.Box( new Rect( 0, 0, WindowWidth, WindowHeight ), String.Empty );
		GUI.Box( new Rect( 0, 0, WindowWidth, WindowHeight ), String.Empty );

		// Running y for each row is 28, 78, 220, 270, then 472 after the screenshot; the buttons
		// are placed upward from that total.
		height += 28;

		// Edit Subject
		this._report.subject = ReportManager.TextField( new Rect( ReportManager.Indent, height, 320, 28 ), "Subject:", this._report.subject );
		height += 50;

		// Edit Description
		this._report.description = ReportManager.TextArea( new Rect( ReportManager.Indent, height, 342, 120 ), 320, "Description:", this._report.description );
		height += 142;

		// Attach Screenshot
		this._attachScreenshot = ReportManager.Toogle( new Rect( ReportManager.Indent, height, 342, 28 ), "Attach Screenshot:", this._attachScreenshot );
		height += 50;

		// Show Screenshot
		Rect imageRect = new Rect( ReportManager.Indent, height, ScreenshotWidth, ScreenshotHeight );
		GUI.Box( imageRect, new GUIContent( this._screenshot ) );

		height += ScreenshotHeight + ReportManager.Indent;
		bool validText = this._report.subject.Length > 0 && this._report.description.Length > 0;
		if ( ! validText )
		{
			// Put a warning
			Color color = GUI.color;
			GUI.color = Color.yellow;
			GUI.Label( new Rect( ReportManager.Indent, height, 200, 28 ), "Not all fields are filled" );
			GUI.color = color;
		}

		// Report is clickable only when both fields are filled; enabling is restored before
		// Cancel, so Cancel always works.
		GUI.enabled = validText;

		// Report Button
		if ( GUI.Button( new Rect( WindowWidth - ReportManager.Indent - 100, height - 28 - ReportManager.Indent - 28 - ReportManager.Indent, 100, 28 ), "Report" ) )
		{
			// Attach Screenshot
			if ( this._attachScreenshot )
			{
				// JPEG quality 75; _screenshot must already exist from OnPostRender when the box
				// is ticked.
				byte[] bytes = this._screenshot.EncodeToJPG( 75 );
				MemoryStream stream = new MemoryStream( bytes );

				Attachment attachment = new Attachment
				{
					stream = stream,
					fileName = ScreenshotFileName,
					contentType = "jpg",
				};

				this._report.attachments.Add( attachment );
			}
				
			// Attach log
			if ( File.Exists( SrcLogPath ) )
			{
				try
				{
					// Copy to the logs folder, create folders if needed
					if ( File.Exists( SrcLogPath ) )
					{
						// The copy is skipped when the destination folder can't be created, and
						// any copy error is only logged.
						if ( ReportManager.CreateDirectory( DstLogPath ) )
						{
							File.Copy( SrcLogPath, DstLogPath, true );
						}
					}
				}
				catch ( Exception e )
				{
					Debug.LogWarning( "Can't copy from " + SrcLogPath + " to " + DstLogPath + "\n" + e.Message );
				}
			}

			// Attach all logs
			MemoryStream memoryStream = new MemoryStream();
			// The zip covers the whole persistent data folder and is built in memory.
			Packer.PackFolderToStream( memoryStream, Application.persistentDataPath );
			
			Attachment attachmentZip = new Attachment
			{
				stream = memoryStream,
				fileName = "logs.zip",
				contentType = "zip",
			};
			
			this._report.attachments.Add( attachmentZip );

			// Request submission
			this._jira.CreateIssue( this._report, this.OnReportCompleted );
			
			// Closing here lets the resume block below run in this same OnGUI call.
			this._enabled = false;
		}

		GUI.enabled = true;

		// Close Button
		if ( GUI.Button( new Rect( WindowWidth - ReportManager.Indent - 100, height - 28 - ReportManager.Indent, 100, 28 ), "Cancel" ) )
		{
			this.Reset(); 
			this._enabled = false;
			// Nothing was sent: the submitter is idle, so F12 opens the form again.
			this._jira.IsProcessing = true;
		}

		// Resumes the game that Enable paused.
		if ( ! this._enabled && this._restorePause )
		{
			this._restorePause = false;
			Game.Resume();
		}

		GUI.EndGroup();
	}

	private void OnReportCompleted( string status )
	{
		Debug.Log( "Reporting issue status: " + status );
	}

	private void Reset()
	{
		if ( this._report != null )
		{
			this._report.Reset();
		}

		this._screenshot = null;
	}

	private static bool CreateDirectory( string filename )
	{
		try
		{
			string dirname = Path.GetDirectoryName( filename );
			// Returns false only when getting or creating the folder throws, after logging a
			// warning.
			if ( dirname != null && ! Directory.Exists( dirname ) )
			{
				Directory.CreateDirectory( dirname );
			}
		}
		catch ( Exception e )
		{
			Debug.LogWarning( "Can't create folder for the file " + filename + "\n" + e.Message );
			return false;
		}

		return true;
	}
}
