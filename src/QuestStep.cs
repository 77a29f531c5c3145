/*
 * Represents one objective inside a quest phase; its type decides how the check is built, tested
 * and described. IsOk decides completion: pointChecked forces success, a pending wait blocks it,
 * then the single check (or checkList for Universal) decides, with MoveToTown also requiring
 * Game.IsStation. Text builds the localized display string from the custom name or a default
 * template, filling placeholders from check.walue by fixed indices per type, then {progress} and
 * quest counters. FormCheck creates a check whose value layout matches the indices Text reads.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

[Serializable]
public class QuestStep
{
	public enum EType
	{
		MoveToTown,
		ObtainGoods,
		ObtainQuestItem,
		VisitTownHall,
		Entrain,
		KillPerson,
		TalkToPerson,
		PersonIsInTown,
		PersonHasLevel,
		HaveValuedPassenger,
		GetMoney,
		Nothing,
		VisitBuilding,
		ObtainCarriage,
		BringAmountOfItems,
		HaveCompany,
		Universal,
		WaitForDays,
		HaveDeposit		
	}
	
#region Data to save
	/// <summary>
	/// The custom name is localized and used as the template; placeholders in it are still filled
	/// by Text.
	/// </summary>
	public string name; // if not empty, then used instead of check type description

	public EType type;
	
	/// <summary>
	/// Set for every step by QuestPhase.Complete and cleared by QuestPhase.Reset; when true IsOk
	/// skips the check.
	/// </summary>
	public bool  pointChecked;

	public bool inverted;	// invert step
	
	public QuestCheck check;
	public QuestCheckList checkList;
	
	/// <summary>
	/// Counted down by QuestPhase.ApplyDaysDelta; while above 0 IsOk stays false.
	/// </summary>
	public float daysToWait;
#endregion
	
	public QuestStep()
	{
		check = new QuestCheck();
		checkList = new QuestCheckList();
	}
	
	public QuestStep( QuestStep other )
	{
		name = other.name;
		type = other.type;
		pointChecked = other.pointChecked;
		
		inverted = other.inverted;
		
		check = new QuestCheck(other.check);
		checkList = new QuestCheckList(other.checkList);
		daysToWait = other.daysToWait;
	}

	public string ToString()
	{
		return Text();
	}

	/// <summary>
	/// Returns the untranslated template for each type; Nothing, Universal and WaitForDays have
	/// none, and an unlisted type logs and throws.
	/// </summary>
	private string _defaultText()
	{
		switch( type )
		{
		case EType.MoveToTown:
			return "Arrive to {townName}";
		case EType.Entrain:
			return "{personName} entrained";
		case EType.TalkToPerson:
			return "Talk to {personName}";
		case EType.KillPerson:
			return "Kill {personName}";
		case EType.ObtainGoods:
			return "Obtain {goodsName}";
		case EType.ObtainQuestItem:
			return "Obtain {questItem}";
		case EType.VisitTownHall:
			return "Visit city hall";
		case EType.VisitBuilding:
			return "Visit building";
		case EType.PersonIsInTown:
			return "Bring {personName} to {townName}";
		case EType.PersonHasLevel:
			return "{personName} is level {number}";
		case EType.HaveValuedPassenger:
			return "Have {price} valued passenger";
		case EType.GetMoney:
			return "Get {money}";
		case EType.ObtainCarriage:
			return "Have {carriage}";
		case EType.BringAmountOfItems:
			// The int at index 2 is the total: above 0 gives the fixed-amount form, otherwise the
			// open-ended form.
			if( check.walue.ByIndex<VValueInt>(2).value > 0 )
				return "Bring {totalToBring} {itemName} ({currentToBring} of {totalToBring} given)";
			else
				return "Bring as many {itemName} as you can ({currentToBring} given)";
		case EType.HaveCompany:
			return "Have {company}";
		case EType.HaveDeposit:
			return "Have {amountOfMoney} deposit";
		case EType.Nothing:
		case EType.Universal:
		case EType.WaitForDays:
			return string.Empty;
		default:
			Debug.LogError("Text for check step '" + type +"' not implemented" );
			throw new System.NotImplementedException();
		}
	}
	
	public string Text()  
	{
		string stepText = string.Empty;
		
		if( string.IsNullOrEmpty( name ) )
		{
			stepText = _defaultText().Localize(ELCategory.Quest);
			
			// Only the default-text path adds the wait suffix, and only the WaitForDays case below
			// fills {waitDays}.
			if( daysToWait > 0 )
				stepText += " " + "after {waitDays}".Localize(ELCategory.Quest);
		}
		else
			stepText = name.Localize(ELCategory.Quest);
		
		
		switch( type )
		{
		case EType.MoveToTown:
			stepText = stepText.Replace( "{townName}", check.walue.ByIndex<VValueTownRef>(0).ToString(true) );
			break;
		case EType.Entrain:
		case EType.KillPerson:
		case EType.TalkToPerson:
			stepText = stepText.Replace( "{personName}", check.walue.ByIndex<VValuePersonRef>(0).ToString(true) );
			break;
		case EType.ObtainGoods:
			// Goods type is at index 0 and amount at index 1; e.g. amount 1 uses pieceWord and
			// amount 3 uses piecesWord.
			var goodsType = check.walue.ByIndex<VValueGoods>(0).value;
		    var amount = check.walue.ByIndex<VValueInt>(1).value;
		    var itemContext = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>
		            .Context.GetEconomyItemContext(goodsType);
		    var goodsString = ("{quantity} {goodsName} {goodsPieces}").Localize(ELCategory.Items);
		    goodsString = goodsString.Replace("{quantity}", amount.ToString(""));
		    goodsString = goodsString.Replace("{goodsName}", goodsType.ToString().Localize(ELCategory.Items));
		    goodsString = goodsString.Replace("{goodsPieces}", (amount > 1 ? itemContext.piecesWord : itemContext.pieceWord).Localize(ELCategory.Items));
			stepText = stepText.Replace( "{goodsName}", goodsString );
			break;
		case EType.ObtainQuestItem:
			QuestItemRef questItemRef = check.walue.ByIndex<VValueItemRef>(0).value;
			int questItemCount = check.walue.ByIndex<VValueInt>(1).value;
			ItemStorageData questItemType = ItemDataBase.GetItem(questItemRef.itemTypeUID);
			string itemName = string.Empty;
			// The count is shown only when above 1; an unknown item UID yields a visible
			// placeholder instead of a name.
			if( questItemCount > 1 )
				itemName += questItemCount + " ";
			itemName += questItemType != null ? questItemType.name.Localize(ELCategory.Items) : "<Invalid Item Type UID>";
			stepText = stepText.Replace( "{questItem}", itemName );
			break;
		case EType.ObtainCarriage:
			QuestItemRef carriageRef = check.walue.ByIndex<VValueItemRef>(0).value;
			ItemStorageData carriageType = ItemDataBase.GetItem(carriageRef.itemTypeUID);
			if(carriageType != null) { 
				stepText = stepText.Replace( "{carriage}", carriageType.name.Localize(ELCategory.Name) );
			} else {
				stepText = stepText.Replace( "{carriage}", "<Invaild Carriage Type>" );
			}
			break;
		case EType.VisitTownHall:
		case EType.Nothing:
		case EType.VisitBuilding:
			break;
		case EType.WaitForDays:
			// Remaining days go into {waitDays} when the template has it, otherwise they are
			// appended in parentheses; at 0 or less the placeholder becomes the localized "Now".
			if( daysToWait > 0 )
			{
				if( stepText.Contains( "{waitDays}" ) )
					stepText = stepText.Replace( "{waitDays}", UIHelper.DaysHoursToString( daysToWait, 1 ) );
				else
					stepText += " (" + UIHelper.DaysHoursToString( daysToWait, 1 ) + ")";
			}
			else
				stepText =  stepText.Replace( "{waitDays}", "Now".Localize(ELCategory.PhysUnits) );
			break;
		case EType.PersonIsInTown:
			stepText = stepText.Replace( "{personName}", check.walue.ByIndex<VValuePersonRef>(0).ToString(true) );
			stepText = stepText.Replace( "{townName}", check.walue.ByIndex<VValueTownRef>(1).ToString(true) );
			break;
		case EType.PersonHasLevel:
			stepText = stepText.Replace( "{personName}", check.walue.ByIndex<VValuePersonRef>(0).ToString(true) );
			stepText = stepText.Replace( "{number}", check.walue.ByIndex<VValueInt>(1).ToString(false) );
			break;
		case EType.HaveValuedPassenger:
			// Money-type steps read a float at index 0 and format it with UIHelper.MoneyToString.
			stepText = stepText.Replace( "{price}", UIHelper.MoneyToString( check.walue.ByIndex<VValueFloat>(0).value, true, false, false ) );
			break;
		case EType.GetMoney:
			stepText = stepText.Replace( "{money}", UIHelper.MoneyToString( check.walue.ByIndex<VValueFloat>(0).value, true, false, false ) );
			break;
		case EType.HaveDeposit:
			stepText = stepText.Replace( "{amountOfMoney}", UIHelper.MoneyToString( check.walue.ByIndex<VValueFloat>(0).value, true, false, false ) );
			break;
		case EType.BringAmountOfItems:
			// Item at index 0, delivered count at index 1 and total at index 2, the same total
			// index _defaultText tests.
			QuestItemRef questItem = check.walue.ByIndex<VValueItemRef>(0).value;
			ItemStorageData questItemStorage = ItemDataBase.GetItem(questItem.itemTypeUID);
			string questItemName = questItemStorage != null ? questItemStorage.name.Localize(ELCategory.Items) : "<Invalid Item Type UID>";
			stepText = stepText.Replace( "{itemName}", questItemName );
			stepText = stepText.Replace( "{currentToBring}", check.walue.ByIndex<VValueInt>(1).value.ToString() );
			stepText = stepText.Replace( "{totalToBring}", check.walue.ByIndex<VValueInt>(2).value.ToString() );
			break;
		case EType.HaveCompany:
			EStationCompanyType companyType = check.walue.ByIndex<VValueCompanyType>(0).value;
			int count = check.walue.ByIndex<VValueInt>(1).value;
            var context = StationCompany.GetContext(companyType);
	        string companyName = context.name.Localize(ELCategory.Name);
	        // E.g. count 3 gives the company name followed by " x 3"; a count of 1 shows the name
	        // alone.
	        if (count > 1)
	            companyName += " x " + count;
            stepText = stepText.Replace("{company}", companyName);
			break;
		case EType.Universal:
			// Each value in the check list fills its placeholders in stepText.
			foreach(var item in checkList.checkList)
				stepText = item.walue.ApplyToText(stepText);
			break;
		default:
			Debug.LogError( "Text for check step '" + type +"' not implemented" );
			throw new System.NotImplementedException();
		}

		// Applied for every type after the type-specific pass, using the single check even for
		// Universal steps.
		stepText = stepText.Replace( "{progress}", check.ProgressText() );

		// Each "{@name}" is replaced with the matching quest counter; the counter scan runs only
		// when the marker is present.
		if( stepText.Contains( "{@" ) )
		{
			foreach( var counter in Game.questManager.QuestCounters().Values )
				stepText = stepText.Replace( "{@" + counter.name + "}", counter.counter.ToString() );
		}

		return stepText;
	}
	
	public bool IsOk
	{
		get
		{
			if( pointChecked )
				return true;
			
			bool completed = false;
			// While a wait remains the check is not evaluated at all.
			if( daysToWait <= 0f )
			{
				if(type == EType.Universal)
					completed = checkList.IsOk;
				else
					completed = check.IsOk;
				
				switch( type )
				{
				// Arrival also requires Game.IsStation, even when the check itself passes.
				case EType.MoveToTown:
					if( !Game.IsStation )
						return false;
					break;
				}
			}

			return completed;
		}
	}
	
	/// <summary>
	/// Maps a step type to a check type, then builds the default value list for it. WaitForDays
	/// gets a HasMoney check and Nothing a QuestCompleted check; Universal is unmapped and throws.
	/// Building visits gain a "phrase" string, BringAmountOfItems a simple "perItem" action list,
	/// and ObtainGoods sets its town value at index 3 to "&lt;Current&gt;", an index that must
	/// match the HasGoods layout from FormWariant.
	/// </summary>
	public static QuestCheck FormCheck( EType type )
	{
		QuestCheck quest_step = new QuestCheck();
		switch( type )
		{
		case EType.MoveToTown:
			quest_step.type = QuestCheck.Type.CurrentTown;
			break;
		case EType.ObtainGoods:
			quest_step.type = QuestCheck.Type.HasGoods;
			break;
		case EType.ObtainQuestItem:
			quest_step.type = QuestCheck.Type.HasQuestItem;
			break;
		case EType.ObtainCarriage:
			quest_step.type = QuestCheck.Type.HasCarriage;
			break;
		case EType.Entrain:
			quest_step.type = QuestCheck.Type.PersonInTrain;
			break;
		case EType.TalkToPerson:
			quest_step.type = QuestCheck.Type.TalkingToPerson;
			break;
		case EType.KillPerson:
			quest_step.type = QuestCheck.Type.PersonDead;
			break;
		case EType.VisitTownHall:
		case EType.VisitBuilding:
			quest_step.type = QuestCheck.Type.InsideBuilding;
			break;
		case EType.PersonIsInTown:
			quest_step.type = QuestCheck.Type.PersonInTown;
			break;
		case EType.PersonHasLevel:
			quest_step.type = QuestCheck.Type.MinimalPersonLevel;
			break;
		case EType.HaveValuedPassenger:
			quest_step.type = QuestCheck.Type.HasValuedPassenger;
			break;
		case EType.GetMoney:
			quest_step.type = QuestCheck.Type.HasMoney;
			break;
		case EType.BringAmountOfItems:
			quest_step.type = QuestCheck.Type.ItemAccumulator;
			break;
		case EType.HaveCompany:
			quest_step.type = QuestCheck.Type.HasCompany;
			break;
		case EType.Nothing:
			quest_step.type = QuestCheck.Type.QuestCompleted;
			break;
		case EType.WaitForDays:
			quest_step.type = QuestCheck.Type.HasMoney;
			break;
		case EType.HaveDeposit:
			quest_step.type = QuestCheck.Type.HasDeposit;
			break;
		default:
			Debug.LogError( "Check formation of '" + type +"' not implemented" );
			throw new System.NotImplementedException();
		}
		
		QuestCheck.FormWariant( quest_step.walue, quest_step.type );
		if( type == EType.VisitBuilding || type == EType.VisitTownHall )
		{
			quest_step.walue.AddValue<VValueString>( "phrase" );
		}
		else if( type == EType.BringAmountOfItems )
		{
			quest_step.walue.AddValue<VValueActions>( "perItem" ).value.simple = true;
		}
		else if( type == EType.ObtainGoods )
		{
			quest_step.walue.ByIndex<VValueTownRef>(3).value.townName = "<Current>";
		}
		quest_step.walue.ApplyValues();

		return quest_step;
	}
}
