/*
 * Runs a branching conversation stored as XML nodes, and can also write that graph back to XML.
 * Start resets the per-conversation state from its arguments and calls Restart. Restart picks an
 * entry statement and calls Proceed, which prints chained NPC statements and then lists the
 * current node's variants as buttons. ChooseVariant resumes the walk from the answer the player
 * picked. Node text, conditions and actions all pass through TranslateText for substitutions;
 * ConditionIsOk and Convolution evaluate conditions on top of Value, and PerformAction runs
 * commands, some of which add temporary answer nodes to _nodes. _currentNodeId is the shared
 * cursor that each of these steps reads or moves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;

public class Dialog
{
	/// <summary>
	/// One vertex of the dialog graph. nodesOut lists the ids that can follow it: a Statement is
	/// NPC speech and a Variant is a player answer. Proceed keeps chaining statements while a
	/// node's first child is a Statement.
	/// </summary>
	public class Node
	{
		public enum Type
		{
			Statement,
			Variant
		}
		/// <summary>
		/// Editor rectangle, stored in the "pos" attribute; Load truncates each component to an
		/// int.
		/// </summary>
		public Rect position;
		public int nodeID;
		/// <summary>
		/// Load and Save never touch this field, so nodes read from XML have it null. Only the
		/// generated finisher nodes, and the node they are attached to, get it filled.
		/// </summary>
		public int[] nodesIn;
		public int[] nodesOut;
		/// <summary>
		/// NextStatement tries the lowest key first. Proceed bumps a key of 0, or a key already
		/// taken, upward to order the answer buttons.
		/// </summary>
		public int key; // Used for sorting nodes.
		public string text;
		public string shortAnswer;
		public string action; // Node action. Can be a sequence of commands, separated with commas
		public string condition; // Condition for node to be used
		public string pickable; // Must be evaluated only if condition is `true`. After evaluation, check pickable and enablePickable
		/// <summary>
		/// These three flags decide whether action, condition and pickable are used at all. Save
		/// writes a flag only when it is true and its matching string is non-empty.
		/// </summary>
		public bool enableAction;
		public bool enableCondition;
		public bool enablePickable;
		public Type type;
		/// <summary>
		/// Set on generated nodes whose text is already localized. Callers pass !localized as
		/// TranslateText's recolor argument, so such text is not localized a second time.
		/// </summary>
		public bool localized;
	}

	/// <summary>
	/// Proceed and ChooseVariant append one of these to _replicas for each spoken line; the flag is
	/// true for the player's own line.
	/// </summary>
	private class Replica
	{
		public Replica(string s, bool me)
		{
		}
	}

	/// <summary>
	/// Built by Load in the constructor. Finisher nodes are appended and removed while the dialog
	/// runs, so the set of ids changes during a conversation.
	/// </summary>
	readonly List<Node> _nodes;
	/// <summary>
	/// -1 means no current node. It is also what NextStatement returns when nothing qualifies.
	/// </summary>
	int _currentNodeId = -1;
	/// <summary>
	/// Replaced in Start with the quest's replacements when a "quest" argument resolves to a quest.
	/// TranslateText and the notify command apply it to text.
	/// </summary>
	Wariant _replacements = new Wariant();
	/// <summary>
	/// Start copies the caller's list into this field, then writes computed values such as name,
	/// currentTownName and the quest counters into it before ApplyValues.
	/// </summary>
	WariantFList _args;
	string _dialogName;
	string _argName;
	Person _argPerson;
	/// <summary>
	/// If set, Restart removes this node from _nodes before it searches for entry statements.
	/// </summary>
	Node _finisherAnswer;
	readonly List<Replica> _replicas = new List<Replica>();
	/// <summary>
	/// Maps a quest id to the finisher node ids that AddQuestFinishers added for it, so the next
	/// call can remove them before adding fresh ones.
	/// </summary>
	Dictionary<string, List<int>> _questMap = new Dictionary<string, List<int>>();
	/// <summary>
	/// Maps a prisoner's person id to the id of the answer node that frees that prisoner.
	/// </summary>
	Dictionary<int, int> _jailMap = new Dictionary<int, int>();
	/// <summary>
	/// Maps an index in the town's auction list to the id of the answer node for that auction.
	/// </summary>
	Dictionary<int, int> _auctionMap = new Dictionary<int, int>();
	/// <summary>
	/// giveitem2 sets this while the item count dialog is open, so ChooseVariant does not advance
	/// until the dialog's callback does.
	/// </summary>
	bool _inModalSubdialog;
	/// <summary>
	/// Reset to false when giveitem2 opens its dialog and set true only when the player confirms;
	/// the giveitemdone condition reads it.
	/// </summary>
	bool _modalSubdialogResult;

	NUChat _chat;

	/// <summary>
	/// The asset name is kept for error messages, and the asset text is parsed straight into
	/// _nodes.
	/// </summary>
	public Dialog(TextAsset textAsset)
	{
		_dialogName = textAsset.name;
		_nodes = Load(textAsset.text);
	}

	/// <summary>
	/// Whitespace characters used to split commands and conditions into words.
	/// </summary>
	static char[] Delimiters = new char[]{' ', '\r', '\n', '\t'};

	/// <summary>
	/// Writes one element per node, named by the lowercase node type ("statement" or "variant"),
	/// with attributes and the node text as content. Optional attributes are written only when
	/// non-empty, and nodesIn and localized are not written at all. Load reads this format back.
	/// </summary>
	public static void Save(List<Node> nodes, string filePath)
	{
		var settings = new XmlWriterSettings {
			Indent = false,
			CloseOutput = true,
			OmitXmlDeclaration = true};
		// CloseOutput is true, so the Close call at the end also closes the file the writer
		// opened.
		var writer = XmlWriter.Create(filePath, settings);

		writer.WriteStartElement("dialog");
		for (var i = 0; i < nodes.Count; ++i) {
			var node = nodes[i];
			// Indent is off, so this whitespace alone puts each node on its own line inside the
			// root element.
			writer.WriteWhitespace("\n\t");
			writer.WriteStartElement(node.type.ToString().ToLower());
			writer.WriteAttributeString("id", node.nodeID.ToString());
			writer.WriteAttributeString("key", node.key.ToString());
			if (node.nodesOut != null && node.nodesOut.Length > 0) {
				// Joins the ids with commas; for example {3, 7} becomes "3,7".
				var out_s = Dialog.NodesArrayToString(node.nodesOut);
				if (out_s != null) {
					writer.WriteAttributeString("nodesOut", out_s);
				}
			}
			// Written as "x,y,width,height", which Load splits on commas.
			writer.WriteAttributeString("pos", node.position.x + "," + node.position.y + "," + node.position.width + "," + node.position.height);
			if (!string.IsNullOrEmpty(node.action)) {
				writer.WriteAttributeString("action", node.action.Refine());
			}
			if (!string.IsNullOrEmpty(node.condition)) {
				writer.WriteAttributeString("condition", node.condition.Refine());
			}
			if (!string.IsNullOrEmpty(node.pickable)) {
				writer.WriteAttributeString("pickable", node.pickable.Refine());
			}
			// An enable flag whose string is empty is dropped on save, so Load will read that node
			// back with the flag off.
			if (!string.IsNullOrEmpty(node.action) && node.enableAction) {
				writer.WriteAttributeString("enableAction", "true");
			}
			if (!string.IsNullOrEmpty(node.condition) && node.enableCondition) {
				writer.WriteAttributeString("enableCondition", "true");
			}
			if (!string.IsNullOrEmpty(node.pickable) && node.enablePickable) {
				writer.WriteAttributeString("enablePickable", "true");
			}
			if (!string.IsNullOrEmpty(node.shortAnswer)) {
				writer.WriteAttributeString("shortAnswer", node.shortAnswer.Refine());
			}
			// Refine is applied to the text both here and in Load, so the text round-trips through
			// the same transformation.
			writer.WriteString(node.text.Refine());
			writer.WriteEndElement();
		}
		writer.WriteWhitespace("\n");
		writer.WriteEndElement();
		writer.Close();
	}

	/// <summary>
	/// Reads the XML as a stream. Each element start first adds any pending node to the list, then
	/// creates a node for a statement or variant element and fills it from that element's
	/// attributes. Text content becomes the node text, and each closing tag other than the root's
	/// adds the node. The result follows document order.
	/// </summary>
	public static List<Node> Load(string xmlText)
	{
		var sr = new System.IO.StringReader(xmlText);
		var tr = new System.Xml.XmlTextReader(sr);
		// With no resolver, the reader does not resolve external references such as DTDs.
		tr.XmlResolver = null;
		var nodes = new List<Node>();
		Node node = null;
		// Remembers the last element name, so text is assigned only while inside a statement or
		// variant element.
		var param = string.Empty;
		while (tr.Read()) {
			switch (tr.NodeType) {
			case System.Xml.XmlNodeType.Element:
				param = tr.Name;
				// A new element start flushes the pending node. This covers self-closing elements,
				// which produce no EndElement; for the root dialog element, node is still null
				// here.
				if (node != null) {
					nodes.Add(node);
					node = null;
				}
				// Element names are compared with the lowercase enum names, the same form Save
				// writes.
				if (tr.Name == Node.Type.Statement.ToString().ToLower())
					node = new Node{ type = Node.Type.Statement, text = string.Empty };
				else if (tr.Name == Node.Type.Variant.ToString().ToLower())
					node = new Node{ type = Node.Type.Variant, text = string.Empty };
				// Walks the element's attributes; any attribute name not listed below is ignored.
				while (tr.MoveToNextAttribute()) {
					switch (tr.Name) {
					case "id":
						node.nodeID = int.Parse(tr.Value);
						break;
					case "key":
						node.key = int.Parse(tr.Value);
						break;
					case "action":
						node.action = tr.Value.Refine();
						break;
					case "condition":
						node.condition = tr.Value.Refine();
						break;
					case "pickable":
						node.pickable = tr.Value.Refine();
						break;
					// Only the presence of the attribute matters: its value is never read, so
					// enableAction="false" still turns the flag on.
					case "enableAction":
						node.enableAction = true;
						break;
					case "enableCondition":
						node.enableCondition = true;
						break;
					case "enablePickable":
						node.enablePickable = true;
						break;
					case "shortAnswer":
						node.shortAnswer = tr.Value.Refine();
						break;
					case "nodesOut":
						// Parses a comma list, so "3,7" becomes [3, 7]; an empty value gives null.
						node.nodesOut = Dialog.NodesArrayFromString(tr.Value);
						break;
					case "pos":
						// Each part is parsed as a float and then truncated, so "10.7,20,100,40"
						// becomes Rect(10, 20, 100, 40).
						var posData = tr.Value.Split(","[0]);
						var x = (int)float.Parse(posData[0]);
						var y = (int)float.Parse(posData[1]);
						var w = (int)float.Parse(posData[2]);
						var h = (int)float.Parse(posData[3]);
						node.position = new Rect(x, y, w, h);
						break;
					}
				}
				break;
			case System.Xml.XmlNodeType.Text:
				if (param != null) {
					if (param == Node.Type.Statement.ToString().ToLower() || param == Node.Type.Variant.ToString().ToLower()) {
						// The text of a statement or variant element becomes that node's text.
						node.text = tr.Value.Refine();
					}
				}
				break;
			// A closing statement or variant tag adds the node and clears it. The closing dialog
			// tag adds nothing.
			case System.Xml.XmlNodeType.EndElement:
				switch (tr.Name) {
				case "dialog":
					break;
				default:
					nodes.Add(node);
					node = null;
					break;
				}
				break;
			default:
				break;
			}
		}
		tr.Close();
		// Adds a node still pending when the stream ends.
		if (node != null)
			nodes.Add(node);
		return nodes;
	}

	/// <summary>
	/// Resolves nodesOut ids to nodes in their listed order and skips ids that NodeById cannot
	/// find. A null node, or one with no outgoing ids, gives an empty list.
	/// </summary>
	List<Node> Children(Node node)
	{
		List<Node> retList = new List<Node>();
		if (node == null || node.nodesOut == null)
			return retList;
		foreach (int id in node.nodesOut) {
			Node nd = NodeById(id);
			if (nd != null)
				retList.Add(nd);
		}
		return retList;
	}

	/// <summary>
	/// Searches _nodes linearly. A missing id is logged as an error and returns null.
	/// </summary>
	Node NodeById(int id)
	{
		foreach (var node in _nodes) {
			if (node.nodeID == id)
				return node;
		}
		Debug.LogError("Dialog: Invalid node " + id);
		return null;
	}

	/// <summary>
	/// Creates a statement with localized text whose only child is the given root, and appends it
	/// to _nodes.
	/// </summary>
	Node FinisherAnswer(int rootNodeId)
	{
		var node = new Node{
			type = Node.Type.Statement,
			nodeID = NextFreeId(),
			text = "Very well. Here is your compensation.".Localize(ELCategory.Talk),
			nodesIn = new int[0],
			nodesOut = new int[]{rootNodeId}};
		_nodes.Add(node);
		return node;
	}

	/// <summary>
	/// Returns the smallest positive id not yet used in _nodes; for ids {1, 2, 4} it returns 3.
	/// Because it scans _nodes, each new node must be added to _nodes before the next call, which
	/// every finisher loop here does.
	/// </summary>
	int NextFreeId()
	{
		var set = new HashSet<int>();
		foreach (var node in _nodes)
			set.Add(node.nodeID);
		var id = 1;
		for (;;) {
			if (!set.Contains(id))
				return id;
			++id;
		}
	}

	/// <summary>
	/// Rebuilds the quest-completion answers on the root node. For each active quest it first
	/// removes that quest's earlier finishers. It then adds a variant for each current phase whose
	/// last step is a visit to this building and whose other steps are done. The root's nodesIn and
	/// nodesOut are edited as lists and written back at the end.
	/// </summary>
	void AddQuestFinishers(int rootNodeId)
	{
		// The building test below reads UIManager.instance.PersonDialog, so nothing is done
		// without a live UIManager.
		if (!UIManager.IsAlive)
			return;
		var node = NodeById(rootNodeId);
		// Copies the arrays into lists so ids can be removed and added, then turned back into
		// arrays at the end.
		var nodesIn = node.nodesIn != null ? new List<int>(node.nodesIn) : new List<int>();
		var nodesOut = node.nodesOut != null ? new List<int>(node.nodesOut) : new List<int>();

		var activeQuests = Game.questManager.ActiveQuests();
		foreach (var questId in activeQuests) {
			var quest = Game.questManager.QuestById(questId);
			if (quest == null)
				continue;
			
			// remove existing quest finishers
			if (_questMap.ContainsKey(questId)) {
				foreach (var finisherNodeId in _questMap[questId]) {
					var finisherNode = NodeById(finisherNodeId);
					_nodes.Remove(finisherNode);
					nodesIn.Remove(finisherNodeId);
					nodesOut.Remove(finisherNodeId);
				}
				_questMap.Remove(questId);
			}

			// add quest finishers
			foreach (var phaseIndex in quest.currentPhaseIndices) {
				var phase = quest.phases[phaseIndex];
				if (phase.steps.Count == 0)
					continue;
				// Only the last step of a phase can make that phase finishable here.
				var stepIndex = phase.steps.Count - 1;
				var step = phase.steps[stepIndex];

				// Step must be VisitTownHall ot VisitBuilding in the right building
				if (step.type != QuestStep.EType.VisitTownHall && step.type != QuestStep.EType.VisitBuilding)
					continue;
				// Building is a flag set; the & tests whether the current building includes the
				// town hall.
				if (step.type == QuestStep.EType.VisitTownHall && (UIManager.instance.PersonDialog.Building & ETownBuilding.TownHall) == 0)
					continue;
				// The building the step needs is the first value of the step's check.
				if (step.type == QuestStep.EType.VisitBuilding && (UIManager.instance.PersonDialog.Building & step.check.walue.ByIndex<VValueBuilding>(0).value) == 0)
					continue;

				// For quest "q1" and phase 2 this gives "CompleteQ q1.2", which PerformAction
				// turns into a phase completion through ParseQuestId.
				var nodeCommands = "CompleteQ " + quest.id + "." + phaseIndex;
				
				// Other steps must be completed
				var activable = true;
				// Every step before the last must already report IsOk.
				for (var index = 0; index < phase.steps.Count - 1; ++index) {
					var s = phase.steps[index];
					if (!s.IsOk) {
						activable = false;
						break;
					}
				}
				if (!activable)
					continue;

				var finisher = new Node{type = Node.Type.Variant, nodeID = NextFreeId()};

				// The step's check can carry custom answer text as its second value.
				var valQuestName = step.check.walue.ByIndex<VValueString>(1);
				var questEndPhaseName = valQuestName != null ? valQuestName.value : null;
				var questName = quest.LocalizedName;
				if (string.IsNullOrEmpty(questEndPhaseName)) {
					questEndPhaseName = (questName.EndsWith(".") || questName.EndsWith("!") || questName.EndsWith("?")
						                 ? questName.Substring(0, questName.Length - 1)
						                 : questName) + "? "
					                    + "I did it. What about the reward?".Localize(ELCategory.Talk);
				} else {
					// Custom text is localized, passed through the quest's dictionary, and gets
					// the quoted quest name in place of {questName} or {quest}.
					questEndPhaseName = questEndPhaseName.Localize(ELCategory.Quest);
					questEndPhaseName = quest.ApplyLocalizeDictionary(questEndPhaseName, false);
					questEndPhaseName = questEndPhaseName.Replace("{questName}", "\"" + questName.TrimEnd() + "\"");
					questEndPhaseName = questEndPhaseName.Replace("{quest}", "\"" + questName.TrimEnd() + "\"");
				}
					
				finisher.text = questEndPhaseName;
				// The text is already localized, so Proceed will not localize it again.
				finisher.localized = true;
				finisher.action = nodeCommands;
				finisher.enableAction = true;
				// This condition hides the answer once the quest is no longer active or is already
				// completed.
				finisher.condition = "QActive " + quest.id + " & !QCompleted " + quest.id;
				finisher.enableCondition = true;
				// Linking in and out to the root sends the conversation back to the root after the
				// answer is chosen.
				finisher.nodesIn = new [] {rootNodeId};
				finisher.nodesOut = new [] {rootNodeId};

				nodesIn.Add(finisher.nodeID);
				nodesOut.Add(finisher.nodeID);
				
				_nodes.Add(finisher);
				if (!_questMap.ContainsKey(questId))
					_questMap.Add(questId, new List<int>());
				_questMap[questId].Add(finisher.nodeID);
			}

		}

		node.nodesIn = nodesIn.ToArray();
		node.nodesOut = nodesOut.ToArray();
	}

	/// <summary>
	/// Rebuilds the finishers on the current node, then shows it again through Proceed so the new
	/// answers appear.
	/// </summary>
	public void UpdateQuestFinishers()
	{
		AddQuestFinishers(_currentNodeId);
		Proceed();
	}

	/// <summary>
	/// Rebuilds the prisoner-release answers for the prisoners held in the current town. It removes
	/// the answers added last time, then adds one variant per prisoner whose person still exists,
	/// all linked in and out of the anchor node.
	/// </summary>
	void AddJailFinishers()
	{
		var node = NodeById(_currentNodeId);
		// A freed prisoner's answer lists the rest under the statement that offered it.
		if (node.type == Node.Type.Variant) node = NodeById(node.nodesIn[0]);
		var nodesIn = node.nodesIn != null ? new List<int>(node.nodesIn) : new List<int>();
		var nodesOut = node.nodesOut != null ? new List<int>(node.nodesOut) : new List<int>();

		// Removes the previous release answers, both from the graph and from the anchor's links.
		foreach (var nodeId in _jailMap.Values) {
			var n = NodeById(nodeId);
			_nodes.Remove(n);
			nodesIn.Remove(nodeId);
			nodesOut.Remove(nodeId);
		}
		_jailMap.Clear();

		var prisoners = Game.jailManager.GetPrisonersInTown(Game.wmNodeManager.CurrentNodeId, false);
		foreach (var prisoner in prisoners) {
			var person = Game.personPool.PersonById(prisoner.PersonId);
			if (person == null)
				continue;

			var finisher = new Node{type = Node.Type.Variant, nodeID = NextFreeId()};
			// The localized template gets the person's name and the formatted deposit filled in.
			var str = "I would like to set {personName} free. (Pay {amountMoney})".Localize(ELCategory.Talk);
			str = str.Replace("{personName}", person.LocalizedName);
			str = str.Replace("{amountMoney}", UIHelper.MoneyToString(prisoner.Deposit, true, false, false));
				
			finisher.text = str;
			finisher.localized = true;
			// Choosing this answer runs jailfreeprisoner, which releases the prisoner and calls
			// this method again, so the list shrinks by one.
			finisher.action = string.Format("jailfreeprisoner {0}", prisoner.PersonId);
			finisher.enableAction = true;
			// The answer stays visible but is shown disabled, with an explanation, when the player
			// has less money than the deposit.
			finisher.pickable = string.Format("hasmoney {0}", prisoner.Deposit);
			finisher.enablePickable = true;
			finisher.nodesIn = new [] {node.nodeID};
			finisher.nodesOut = new [] {node.nodeID};

			nodesIn.Add(finisher.nodeID);
			nodesOut.Add(finisher.nodeID);

			_nodes.Add(finisher);
			// Keyed by person id, so the next call can find and remove this node.
			_jailMap.Add(prisoner.PersonId, finisher.nodeID);
		}

		node.nodesIn = nodesIn.ToArray();
		node.nodesOut = nodesOut.ToArray();
	}

	/// <summary>
	/// Rebuilds one answer per auction in the current town on the current node, replacing those
	/// added last time. Each answer is keyed by the auction's index in the town list.
	/// </summary>
	void AddAuctionFinishers()
	{
		var node = NodeById(_currentNodeId);
		var nodesIn = node.nodesIn != null ? new List<int>(node.nodesIn) : new List<int>();
		var nodesOut = node.nodesOut != null ? new List<int>(node.nodesOut) : new List<int>();

		foreach (var nodeId in _auctionMap.Values) {
			var n = NodeById(nodeId);
			_nodes.Remove(n);
			nodesIn.Remove(nodeId);
			nodesOut.Remove(nodeId);
		}
		_auctionMap.Clear();

		var auctions = Game.economyManager.auctionManager.GetAuctionListInTown(Game.wmNodeManager.CurrentNodeId);
		for (var i = 0; i != auctions.Count; ++i) {
			var auction = auctions[i];
			var finisher = new Node{type = Node.Type.Variant, nodeID = NextFreeId()};
			var str = "I would like to participate in {auctionName}.".Localize(ELCategory.Talk);
			// The auction name is localized in the Name category before it is put into the
			// template.
			str = str.Replace("{auctionName}", auction.Name.Localize(ELCategory.Name));
				
			finisher.text = str;
			finisher.localized = true;
			// Stores the auction only by its list index; startauction fetches the list again, so
			// the town's auction order must not change between building the answer and choosing
			// it.
			finisher.action = string.Format("startauction {0}", i);
			finisher.enableAction = true;
			// Pickable only when participation is allowed and the attitude is at least the
			// configured minimum. The quoted town name is the third word, and _orgFromArg looks it
			// up as an organization name.
			finisher.pickable = string.Format("auctioncanparticipate {0} & attitudeatleast {1} \"{2}\"", i, Organization.UIAttitude(OrganizationManager.options.auctionAccess.min), Game.player.CurrentTownName);
			finisher.enablePickable = true;
			// Links to _currentNodeId itself, whereas AddJailFinishers may move up to a parent
			// statement.
			finisher.nodesIn = new [] {_currentNodeId};
			finisher.nodesOut = new [] {_currentNodeId};

			nodesIn.Add(finisher.nodeID);
			nodesOut.Add(finisher.nodeID);

			_nodes.Add(finisher);
			_auctionMap.Add(i, finisher.nodeID);
		}

		node.nodesIn = nodesIn.ToArray();
		node.nodesOut = nodesOut.ToArray();
	}

	/// <summary>
	/// Orders the candidate ids by key, then returns the first one whose condition is disabled or
	/// passes, or -1. The input list is emptied as a side effect, so callers pass a list they no
	/// longer need. Example: ids 4 (key 2) and 9 (key 1) sort to [9, 4]; if 9's condition fails, 4
	/// is returned.
	/// </summary>
	int NextStatement(List<int> nodes)
	{
		if (nodes == null || nodes.Count == 0)
			return -1;
		var nextNodeId = -1;

		// get list of sorted and unique nodes
		List<int> sortedNodes = new List<int>();
		while (nodes.Count > 0) {
			// This is a selection sort. Because the comparison is <=, the last id among equal keys
			// wins each round, while a key of 0 stops the scan at the first zero-key node found.
			int minKey = int.MaxValue;
			int minId = nodes[0];
			foreach (var id in nodes) {
				var n = NodeById(id);
				if (n.key <= minKey) {
					minId = id;
					minKey = n.key;
					if (minKey == 0)
						break;
				}
			}
			sortedNodes.Add(minId);
			nodes.Remove(minId);
		}

		// find first node with satisfied condition
		foreach (var nd in sortedNodes) {
			var n = NodeById(nd);
			if (n == null)
				continue;
			// The condition is expanded without recolor, so placeholders become plain values that
			// Value can parse.
			if (!n.enableCondition || ConditionIsOk(n.nodeID, TranslateText(n.condition, false))) {
				nextNodeId = nd;
				break;
			}
		}
		return nextNodeId;
	}

	/// <summary>
	/// Returns false for an empty graph. Otherwise it resets the per-conversation state and copies
	/// the arguments. It then derives name, name0, quest replacements, town name, newspaper price
	/// and counters, applies them, and returns Restart's result.
	/// </summary>
	public bool Start(WariantFList args, NUChat chat)
	{
		if (_nodes.Count == 0)
			return false;

		_replacements = new Wariant();
		_argName = null;
		_argPerson = null;

		_args = new WariantFList(args);
		_chat = chat;

		// Clears the spoken history from the previous conversation.
		_replicas.Clear();

		var argName = _args.Value<VValueString>("name", true);
		if (argName != null)
			_argName = argName.value;
		var argPerson = _args.Value<VValuePersonRef>("person", true);
		// When a person argument resolves, its name overrides any name argument, and the name
		// argument's value is updated to match.
		if (argPerson != null) {
			_argPerson = Game.personPool.PersonById(argPerson.value.personUID);
			if (_argPerson != null) {
				_argName = _argPerson.name;
				if (argName != null)
					argName.value = _argName;
			}
		}

		// name0 gets the first word of the name, so "John Smith" gives "John".
		var argName0 = _args.Value<VValueString>("name0", true);
		if (argName0 != null) {
			var chunks = _argName.Split(new char[]{' '});
			if (chunks.Length > 0)
				argName0.value = chunks[0];
		}

		var argQuest = _args.Value<VValueQuestRef>("quest", true);
		if (argQuest != null && argQuest.value != null && argQuest.value.questId != null) {
			var quest = Game.questManager.QuestByRef(argQuest.value);
			// Later substitutions in TranslateText use a copy of the quest's replacement values.
			if (quest != null) {
				_replacements = new Wariant(quest.replacements);
			}
		}

		var argTownName = _args.Value<VValueString>("currentTownName", true);
		// The town name is stored as an empty string when the player has no current town.
		argTownName.value = Game.player.CurrentTownName ?? string.Empty;

		// Used for the price lookup when no town is found for the name.
		var stationType = EStationType.SmallStation;
		if (!string.IsNullOrEmpty(argTownName.value)) {
			var town = Game.wmNodeManager.GetTown(WorldMap.TownIdByName(argTownName.value));
			if (town != null)
				stationType = town.StationType;
		}

		var argEconomyNewspaperPrice = _args.Value<VValueFloat>("economyNewsPrice", true);
		argEconomyNewspaperPrice.value = Game.economyManager.GetSubscriptionPricePerMonth(stationType);

		// Counters are refreshed into _args before ApplyValues, so text and conditions see current
		// values from the first line on.
		_updateCounterArgs();

		_args.ApplyValues();

		return Restart();
	}

	void _updateCounterArgs()
	{
		foreach (var it in Game.questManager.QuestCounters()) {
			var arg = _args.Value<VValueInt>("@" + it.Value.name, true);
			arg.value = it.Value.counter;
		}
		_args.ApplyValues();
	}

	/// <summary>
	/// Removes any finisher answer left from before. It then treats every statement that no node
	/// lists in nodesOut as an entry, picks the first by key whose condition passes, and shows it.
	/// Example: statements 1, 2 and 5 where node 3 lists 5 give entries [1, 2]. Returns false when
	/// there is no entry or none qualifies.
	/// </summary>
	public bool Restart()
	{
		// Remove last finisher answer
		if (_finisherAnswer != null) {
			_nodes.Remove(_finisherAnswer);
			_finisherAnswer = null;
		}

		// Find initial statements
		var nodesIn = new List<int>();
		foreach (var node in _nodes) {
			if (node.type == Node.Type.Statement) {
				nodesIn.Add(node.nodeID);
			}
		}

		// Remove all statements with parent nodes
		foreach (var node in _nodes) {
			if (node.nodesOut == null)
				continue;
			foreach (var outId in node.nodesOut) {
				if (nodesIn.Contains(outId))
					nodesIn.Remove(outId);
			}
		}
		if (nodesIn.Count == 0) {
			Debug.LogError("Dialog: no entry statements");
			return false;
		}

		// Get statement with the condition met
		_currentNodeId = NextStatement(nodesIn);
		if (_currentNodeId == -1)
			return false;

		Proceed();
		return true;
	}

	/// <summary>
	/// Ends the chat; the flag is passed straight to StopChat.
	/// </summary>
	void Stop(bool stopImmediately = false)
	{
		_chat.StopChat(stopImmediately);
	}

	/// <summary>
	/// First loop: shows the current node's text as an NPC line, and while its first child is a
	/// statement, moves to the best child statement and repeats. After the loop, the last
	/// statement's children are the answers, listed as numbered buttons. The chat stops if there
	/// are no answers, none pass their condition, or no child statement qualifies.
	/// </summary>
	void Proceed()
	{
		List<Node> cld;
		var nodesIn = new List<int>();
		bool isPersonPhrase = true;
		for (;;) {
			var node = NodeById(_currentNodeId);
			// An action starting with "&" runs as soon as the text is shown. Otherwise the node id
			// goes to the chat with the line and the action is not run here.
			var doAnswersFirst = node.action != null && node.action.StartsWith("&");
			if (!string.IsNullOrEmpty(node.text)) {
				// Only the first NPC line of this call gets the person's portrait.
				var sprite = isPersonPhrase ? _chat.personIcon : null;
				_replicas.Add(new Replica(node.text, false));
				_chat.AddSay(NUChat.Say.Type.NpcText, -1, TranslateText(node.text, true, true), doAnswersFirst ? -1 : node.nodeID, sprite);

				if (isPersonPhrase)
					isPersonPhrase = false;
			} else {
				// A node with no text runs its action immediately, since there is no line to
				// attach it to.
				doAnswersFirst = true;
			}
			if (doAnswersFirst) {
				if (node.enableAction)
					PerformAction(node.nodeID, TranslateText(node.action, false));
			}

			// NextStatement empties nodesIn on each call, so it holds only the latest node's
			// children.
			cld = Children(node);
			foreach (var n in cld) {
				nodesIn.Add(n.nodeID);
			}
			// Only the type of the first child decides whether speech continues or answers are
			// shown.
			if (cld.Count == 0 || cld[0].type != Node.Type.Statement)
				break;

			_currentNodeId = NextStatement(nodesIn);
			if (_currentNodeId == -1) {
				Stop();
				return;
			}
		}

		// cld == children of current node
		var parentNode = NodeById(_currentNodeId);
		cld = Children(parentNode);
		if (cld.Count == 0) {
			Stop();
			return;
		}
		else {
			// Create dictionary of alive keys for all child nodes
			var keys = new List<int>();
			var keyToNode = new Dictionary<int, Node>();
			foreach (var node in cld) {
				var key = node.key;
				while (key == 0 || keyToNode.ContainsKey(key)) ++key;
				keyToNode[key] = node;
				keys.Add(key);
			}
			// Parse nodes in order according to 'key' field
			keys.Sort();
			// Buttons are numbered from 1. A count still at 1 after the loop means no answer
			// passed its condition, and the chat is stopped.
			var answersCount = 1;
			foreach (var key in keys) {
				var node = keyToNode[key];
				if (!node.enableCondition || ConditionIsOk(node.nodeID, TranslateText(node.condition, false))) {
					// shortAnswer, when present, is the button label instead of the full text.
					var str = !string.IsNullOrEmpty(node.shortAnswer) ? node.shortAnswer : node.text;
					str = TranslateText(str, !node.localized, true);
					// Explanation lists are collected only for pickable answers. A failing
					// pickable turns the button into a DisabledButton that shows why.
					var posExplains = node.enablePickable ? new List<string>() : null;
					var negExplains = node.enablePickable ? new List<string>() : null;
					var sayType = !node.enablePickable || ConditionIsOk(node.nodeID, TranslateText(node.pickable, false), posExplains, negExplains) ? NUChat.Say.Type.Button : NUChat.Say.Type.DisabledButton;
					_chat.AddSay(sayType, answersCount, str, node.nodeID, null, posExplains, negExplains);
					++answersCount;
				}
			}
			if (answersCount == 1) {
				Stop();
			}
		}
	}

	/// <summary>
	/// Called when the player picks an answer. It echoes the text as the hero's line, runs the
	/// node's action if enabled (PerformAction expands it itself), and then moves on unless
	/// giveitem2 opened a modal dialog. Unknown ids are ignored.
	/// </summary>
	public void ChooseVariant(int id)
	{
		var node = NodeById(id);
		if (node == null)
			return;
		_currentNodeId = id;
		_replicas.Add(new Replica(node.text, true));
		_chat.AddSay(NUChat.Say.Type.MyText, -1, TranslateText(node.text, !node.localized, true), node.nodeID, Game.personPool.Hero().portrait.obj);
		if (node.enableAction) {
			PerformAction(node.nodeID, node.action);
		}
		if (!_inModalSubdialog)
			_proceedAfterVariant(id);
	}

	/// <summary>
	/// Picks the best child statement of the chosen answer and shows it, or stops the chat
	/// immediately when none qualifies.
	/// </summary>
	void _proceedAfterVariant(int id)
	{
		var node = NodeById(id);
		if (node == null)
			return;

		var cld = Children(node);
		var nodesIn = new List<int>();
		foreach (var n in cld) {
			nodesIn.Add(n.nodeID);
		}
		_currentNodeId = NextStatement(nodesIn);
		if (_currentNodeId == -1)
			Stop(true);
		else {
			Proceed();
		}
	}

	/// <summary>
	/// Runs the action of a node by id, and does nothing when the node is missing or its action is
	/// disabled.
	/// </summary>
	public void PerformActionsForNode(int id)
	{
		var node = NodeById(id);
		if (node == null || !node.enableAction)
			return;
		PerformAction(node.nodeID, node.action);
	}

	/// <summary>
	/// Splits "quest.phase.step"; for example "q1.2.0" gives quest q1, phase 2, step 0, and missing
	/// parts become -1. A phase out of range resets both phase and step to -1, and a step out of
	/// range resets only the step. It returns null when the quest is unknown.
	/// </summary>
	Quest ParseQuestId(string qid, out int phase, out int step)
	{
		var chunks = qid.Split(new char[]{'.'});
		phase = chunks.Length > 1 ? Convert.ToInt32(chunks[1]) : -1;
		step = chunks.Length > 2 ? Convert.ToInt32(chunks[2]) : -1;
		var quest = Game.questManager.QuestById(chunks[0]);
		if (quest == null) {
			return null;
		}
		if (phase != -1 && phase >= quest.phases.Count) {
			Debug.LogError("Dialog: invalid quest phase " + phase  + " in quest " + qid);
			phase = step = -1;
		}
		if (step != -1 && step >= quest.phases[phase].steps.Count) {
			Debug.LogError("Dialog: invalid quest step " + step + " in phase " + phase + " in quest " + qid);
			step = -1;
		}
		return quest;
	}

	/// <summary>
	/// Strips one pair of surrounding quotes, expands the text, and splits it into commands on
	/// commas outside quotes. It then splits each command into words and runs it. An unknown
	/// command, or a known one with the wrong argument count, throws InvalidDataException and skips
	/// the commands after it. After all commands it refreshes counters and, with a live UI, the
	/// quest, feature and panel state.
	/// </summary>
	void PerformAction(int nodeId, string action)
	{
		if (string.IsNullOrEmpty(action))
			return;

		// Sometimes action may be quoted
		if (action.StartsWith("\"") && action.EndsWith("\"")) {
			action = action.Substring(1, action.Length - 2);
		}

		var commands = new List<string>();
		// Commas inside quotes survive, so `notify "a, b", money 5` is two commands.
		var quotedCommands = QuotedSplit(TranslateText(action, false), new char[]{','});
		foreach (var quotedCommand in quotedCommands) {
			var cmd = quotedCommand.TrimStart(Delimiters).TrimEnd(Delimiters);
			// The "&" prefix only marks early execution for Proceed; it is not part of the command
			// name.
			if (cmd.StartsWith("&"))
				cmd = cmd.Substring(1);
			commands.Add(cmd);
		}

		// Starts true, so the event panel is refreshed after every action when the UI is alive.
		var updateEventPanel = true;

		foreach (var cmd in commands) {
			// Splits on whitespace but keeps quoted words whole, quotes included.
			var rawArgs = QuotedSplit(cmd, Delimiters);
			if (rawArgs.Length == 0)
				continue;

			// Workaround for values like '2*5' - computing arguments
			for (var i = 1; i < rawArgs.Length; ++i) {
				var rawArg = true;
				for (int k = 0, kMax = rawArgs[i].Length; k != kMax; ++k) {
					var c = rawArgs[i][k];
					if (Char.IsLetter(c) || c == '{' || c == '@') {
						rawArg = false;
						break;
					}
				}
				if (rawArg) {
					var arg = rawArgs[i];
					if (arg.StartsWith("\"") && arg.EndsWith("\"")) {
						arg = arg.Substring(1, arg.Length - 2);
					}
					try {
						var calc = new ExpressionCalculator(arg);
						var result = calc.Calculate();
						if (result.IsValue) {
							if (result.type == ExpressionCalculator.ELexemType.FloatValue || result.type == ExpressionCalculator.ELexemType.IntValue) {
								switch (result.type) {
								case ExpressionCalculator.ELexemType.FloatValue:
									rawArgs[i] = result.value.ToString();
									break;
								case ExpressionCalculator.ELexemType.IntValue:
									// Integer results are cast so they print without a fractional
									// part.
									rawArgs[i] = ((int)result.value).ToString();
									break;
								}
							}
						}
					} catch (Exception e) {
						Debug.LogWarning("Arg '" + rawArgs[i] + "' cannot be computed: " + e.Message);
					}
				}
			}
			// Command names are matched case-insensitively, but each branch also checks the
			// argument count.
			var command = rawArgs[0].ToLower();
			// hire, fire/dismiss and removeperson act on the dialog's person and do nothing
			// without one.
			if (command == "hire") {
				if (_argPerson != null && _argPerson.CanBeHired) {
					_argPerson.Hire();
				}
			}
			else if (command == "fire" || command == "dismiss") {
				if (_argPerson != null)
					_argPerson.Fire();
			}
			else if (command == "removeperson") {
				if (_argPerson != null)
					Game.personPool.RemovePerson(_argPerson.UID);
			}
			else if (command == "showstats" && rawArgs.Length == 1) {
				_chat.ShowPersonStats();
			}
			else if (command == "addqfinishers" && rawArgs.Length == 1) {
				AddQuestFinishers(_currentNodeId);
			}
			else if (command == "showjail" && rawArgs.Length == 1) {
				AddJailFinishers();
				_chat.ShowJail();
			}
			else if (command == "showauction" && rawArgs.Length == 1) {
				AddAuctionFinishers();
			}
			else if (command == "jailfreeprisoner" && rawArgs.Length == 2) {
				// Releases the prisoner only if the person exists, then rebuilds the release
				// answers without that prisoner.
				var personId = System.Convert.ToInt32(rawArgs[1]);
				var person = Game.personPool.PersonById(personId);
				if (person != null) {
					Game.jailManager.ReleasePrisoner(personId);
					AddJailFinishers();
				}
			}
			else if (command == "showq" && rawArgs.Length == 2) {
				_chat.ShowQuest(rawArgs[1]);
			}
			else if (command == "showtownq") {
				var filter = rawArgs.Length == 2 ? rawArgs[1] : null;
				_chat.ShowTownQuests(filter);
			}
			else if (command == "showorgq" && rawArgs.Length == 2) {
				_chat.ShowOrganizationQuests(rawArgs[1]);
			}
			else if (command == "showcreditpanel" && rawArgs.Length == 1) {
				_chat.ShowCreditPanel();
			}
			else if (command == "showdepositpanel" && rawArgs.Length == 1) {
				_chat.ShowDepositPanel();
			}
			else if (command == "showbankops" && rawArgs.Length == 1) {
				_chat.ShowBankOperations();
			}
			else if (command == "showinventory" && rawArgs.Length == 1) {
				if (_argPerson != null && _argPerson.character != null && _argPerson.character.Store != null) {
					_chat.ShowInventory(_argPerson.character.Inventory);
				}
			}
			else if (command == "showitemchooser" && rawArgs.Length == 1) {
				_chat.ShowItemChooser();
			}
			else if (command == "hideleftpanel" && rawArgs.Length == 1) {
				_chat.HideLeftPanel();
			}
			else if (command == "beginq" && rawArgs.Length == 2) {
				Game.questManager.ActivateQuest(rawArgs[1]);
			}
			else if (command == "failq" && rawArgs.Length == 2) {
				Game.questManager.FailQuest(rawArgs[1]);
			}
			else if ((command == "completeq" || command == "completestepq") && rawArgs.Length == 2) {
				int phase, step;
				var quest = ParseQuestId(rawArgs[1], out phase, out step);
				if (quest != null) {
					if (phase != -1) {
						if (step != -1) {
							quest.phases[phase].steps[step].pointChecked = true;
						} else {
							var p = quest.phases[phase];
							p.Complete();
						}
					} else {
						Game.questManager.CompleteQuest(quest.id);
					}
					updateEventPanel = true;
					quest.BlinkingInPanel = true;
					Game.questManager.Update(true);
				}
			}
			else if (command == "setqphase" && rawArgs.Length == 2) {
				int phase, step;
				var quest = ParseQuestId(rawArgs[1], out phase, out step);
				if (quest != null) {
					if (phase != -1) {
						quest.SetCurrentPhase(phase);
						updateEventPanel = true;
						quest.BlinkingInPanel = true;
						Game.questManager.Update(true);
					} else {
						Debug.LogError("SetQPhase: No phase specified");
					}
				}
			}
			else if (command == "changeqdeadline" && rawArgs.Length == 3) {
				int phase, step;
				var quest = ParseQuestId(rawArgs[1], out phase, out step);
				// Days are added to the phase deadline when a phase is given, otherwise to the
				// quest's. A negative value shortens the deadline.
				var days = Convert.ToSingle(rawArgs[2]);
				if (quest != null) {
					if (phase != -1) {
						quest.phases[phase].daysLeft += days;
						quest.BlinkingInPanel = true;
						Game.questManager.Update(true);
					} else {
						quest.daysLeft += days;
						quest.BlinkingInPanel = true;
						Game.questManager.Update(true);
					}
				}
			}
			else if (command == "changeattitude" && rawArgs.Length >= 2) {
				if (_argPerson != null) {
					// The attitude change is given in hundredths, so 25 becomes 0.25. An optional
					// third word names the organization; otherwise the person's organization is
					// used.
					var dAttitude = Convert.ToInt32(rawArgs[1]) / 100f;
					var org = rawArgs.Length > 2 ? Game.orgManager.OrgByName(rawArgs[2]).GetRef() : _argPerson.org;
					QuestAction.AttitudeAction(org, new PersonRef(0), dAttitude).Action(true);
					_chat.UpdateReputation();
				}
			}
			else if (command == "entrain" && rawArgs.Length == 1) {
				if (_argPerson != null && _argPerson.characterController != null && Singleton<StationCrewManager>.instance != null) {
					Singleton<StationCrewManager>.instance.EntrainPerson(_argPerson);
				}
			}
			else if (command == "untrain" && rawArgs.Length == 1) {
				if (_argPerson != null) {
					_argPerson.Untrain(true);
				}
			}
			else if (command == "takecontrol" && rawArgs.Length == 1) {
				if (_argPerson != null && _argPerson.character != null) {
					_argPerson.character.IsAIControlled = false;
					if (UIManager.IsAlive && !Game.IsWorldMap) {
						UIManager.instance.CharacterPanel.Rebuild(false);
					}
				}
			}
			else if (command == "releasecontrol" && rawArgs.Length == 1) {
				if (_argPerson != null && _argPerson.character != null) {
					_argPerson.character.IsAIControlled = true;
					if (UIManager.IsAlive && !Game.IsWorldMap) {
						UIManager.instance.CharacterPanel.Rebuild(false);
					}
				}
			}
			else if (command == "setgroup" && rawArgs.Length == 2) {
				if (_argPerson != null) {
					var group = Person.EGroup.Misc;
					var valid = false;
					// Compares the name with each integer from 0 to the enum's count minus 1, cast
					// to EGroup. An unmatched name leaves the group unchanged.
					for (var e = 0; e < System.Enum.GetValues(typeof(Person.EGroup)).Length; e++) {
						if (rawArgs[1] == ((Person.EGroup)e).ToString()) {
							group = (Person.EGroup)e;
							valid = true;
							break;
						}
					}
					if (valid) {
						_argPerson.group = group;
					}
				}
			}
			else if (command == "sethireprice" && rawArgs.Length == 2) {
				if (_argPerson != null) {
					var price = Convert.ToSingle(rawArgs[1]);
					_argPerson.priceForHire = price;
				}
			}
			else if (command == "money" && rawArgs.Length >= 2) {
				// The amount is signed. An optional third word is matched against EPayment names
				// and defaults to EPayment.None.
				var montant = Convert.ToSingle(rawArgs[1]);
				var destinator = EPayment.None;
				if (rawArgs.Length > 2) {
					var payementNames = new List<int>((int[])System.Enum.GetValues(typeof(EPayment)));
					foreach (var nb in payementNames) {
						var type = (EPayment)nb;
						if (type.ToString() == rawArgs[2]) {
							destinator = type;
							break;
						}
					}
				}
				Game.player.ChangeMoney(montant, destinator);
			}
			else if (command == "addhours" && rawArgs.Length == 2) {
				var d = Convert.ToInt32(rawArgs[1]);
				// Hours become days, so 36 hours adds 1.5 days.
				Game.timeLine.AddDays(d / 24.0f);
			}
			else if (command == "obtainitem" && rawArgs.Length >= 2) {
				var itemId = System.Convert.ToInt32(rawArgs[1]);
				// The count is used only when the third word starts with a digit: "obtainitem 12
				// 3" gives 3, and "obtainitem 12 x" gives 1.
				var itemCount = rawArgs.Length > 2 && Char.IsDigit(rawArgs[2][0]) ? System.Convert.ToInt32(rawArgs[2]) : 1;
				var itemData = ItemDataBase.GetItem(itemId);
				if (itemData == null)
					Debug.LogError("No item type with id " + itemId);
				else if (itemData.itemType == EItemType.EconomyItem) {
					var goodContext = ItemDataBase.GetItemContext(itemId) as EconomyItemContext;
					Game.player.AddGoods(goodContext.goodsType, itemCount);
				} else {
					Game.itemManager.AddQuestItem(itemId, itemCount);
				}
			}
			else if (command == "removeitem" && rawArgs.Length >= 2) {
				var itemId = System.Convert.ToInt32(rawArgs[1]);
				var itemCount = rawArgs.Length > 2 && Char.IsDigit(rawArgs[2][0]) ? System.Convert.ToInt32(rawArgs[2]) : 1;
				var itemData = ItemDataBase.GetItem(itemId);
				if (itemData == null)
					Debug.LogError("No item type with id " + itemId);
				else if (itemData.itemType == EItemType.EconomyItem) {
					var goodContext = ItemDataBase.GetItemContext(itemId) as EconomyItemContext;
					Game.player.DeleteGoods(goodContext.goodsType, itemCount);
				} else {
					Game.itemManager.RemoveQuestItem(itemId, itemCount, true, false, Game.player.CurrentNodeId);
				}
			}
			else if (command == "takeitem" && rawArgs.Length >= 2) {
				var itemId = System.Convert.ToInt32(rawArgs[1]);
				var itemCount = rawArgs.Length > 2 && Char.IsDigit(rawArgs[2][0]) ? System.Convert.ToInt32(rawArgs[2]) : 1;
				if (_argPerson != null)
					QuestAction.MoveItemAction(_argPerson.UID, Game.personPool.Hero().UID, itemId, itemCount).Action(true);
			}
			else if (command == "giveitem" && rawArgs.Length == 2) {
				int phase, step;
				var quest = ParseQuestId(rawArgs[1], out phase, out step);
				if (quest != null && phase != -1 && step != -1 && phase < quest.phases.Count && step < quest.phases[phase].steps.Count && quest.phases[phase].steps[step].type == QuestStep.EType.BringAmountOfItems) {
					var w = quest.phases[phase].steps[step].check.walue;
					var itemRef = w.ByIndex<VValueItemRef>(0).value;
					var itemHad = w.ByIndex<VValueInt>(1).value;
					var itemNeed = w.ByIndex<VValueInt>(2).value;
					// Example: needed 10 and already brought 4 leaves 6; if only 3 are available,
					// the dialog offers 3. A remainder of 0 or less is also replaced by the
					// available count.
					var itemLeft = itemNeed - itemHad;
					var itemAvailHave = 0;
					var itemData = ItemDataBase.GetItem(itemRef.itemTypeUID);
					var goodsType = EEconomyGoodsType.Coal;
					if (itemData.itemType == EItemType.EconomyItem) {
						// Counts one per matching item across the player's goods in town;
						// goodsType ends up as the last bucket that held a match.
						var goodsInTown = Game.itemManager.PlayerGoodsInTown(Game.player.CurrentNodeId, false);
						foreach (var goods in goodsInTown) {
							foreach (var goodId in goods.Value) {
								var good = Game.itemManager.ItemById(goodId);
								if (good.BaseTypeID == itemRef.itemTypeUID) {
									itemAvailHave += 1;
									goodsType = goods.Key;
								}
							}
						}
					} else {
						var items = Game.itemManager.AvailableQuestItems(itemRef.itemTypeUID, itemLeft, false, Game.player.CurrentNodeId);
						itemAvailHave = Game.itemManager.ItemCount(items);
					}
					
					if (itemAvailHave < itemLeft || itemLeft <= 0) {
						itemLeft = itemAvailHave;
					}
					// The dialog answers later through the callback: on confirm, the count brought
					// grows by the chosen value and that many items are removed.
					UIManager.instance.ItemsCountDialog.Show(itemRef.itemTypeUID, 0, itemLeft, callBackResult: (result, value) => {
						if (result) {
							w.ByIndex<VValueInt>(1).value += value;
							if (itemData.itemType == EItemType.EconomyItem) {
								Game.player.DeleteGoods(goodsType, value);
							} else {
								Game.itemManager.RemoveQuestItem(itemRef.itemTypeUID, value, true, false, Game.player.CurrentNodeId);
							}
							for (var i = 0; i < value; ++i) {
								// The step's actions run once per item given, so giving 3 items
								// runs them 3 times.
								w.ByIndex<VValueActions>(3).value.DoActions();
							}
							updateEventPanel = true;
						}
					});
				} else {
					// Works out which requirement failed so the logged error names it.
					var err = (string)null;
					if (quest == null)
						err = "Quest not found";
					else if (phase == -1 || phase >= quest.phases.Count)
						err = "Wrong phase index";
					else if (step == -1 || step >= quest.phases[phase].steps.Count)
						err = "Wrong step index";
					else if (quest.phases[phase].steps[step].type != QuestStep.EType.BringAmountOfItems)
						err = "Step type is not 'BringAmountOfItems'";
					Debug.LogError("Invalid GiveItem command usage: " + rawArgs[1] + (err == null ? string.Empty : " - " + err));
				}
			}
			else if (command == "giveitem2" && rawArgs.Length == 4) {
				var itemTypeUID = System.Convert.ToInt32(rawArgs[1]);
				var itemLeft = System.Convert.ToInt32(rawArgs[2]);
				var dlgCommands = rawArgs[3];
				var itemAvailHave = 0;
				var itemData = ItemDataBase.GetItem(itemTypeUID);
				var goodsType = EEconomyGoodsType.Coal;
				if (itemData.itemType == EItemType.EconomyItem) {
					var goodsInTown = Game.itemManager.PlayerGoodsInTown(Game.player.CurrentNodeId, false);
					foreach (var goods in goodsInTown) {
						foreach (var goodId in goods.Value) {
							var good = Game.itemManager.ItemById(goodId);
							if (good.BaseTypeID == itemTypeUID) {
								itemAvailHave += 1;
								goodsType = goods.Key;
							}
						}
					}
				} else {
					var items = Game.itemManager.AvailableQuestItems(itemTypeUID, itemLeft, false, Game.player.CurrentNodeId);
					itemAvailHave = Game.itemManager.ItemCount(items);
				}

				// The offer is capped by what the player has; 0 items means no dialog opens and
				// the modal flag stays off.
				itemLeft = Mathf.Min(itemLeft, itemAvailHave);
				
				if (itemLeft > 0) {
					_modalSubdialogResult = false;
					// Makes ChooseVariant skip advancing, since the callback advances instead.
					_inModalSubdialog = true;
					UIManager.instance.ItemsCountDialog.Show(itemTypeUID, 0, itemLeft, callBackResult: (result, value) => {
						if (result) {
							if (itemData.itemType == EItemType.EconomyItem) {
								Game.player.DeleteGoods(goodsType, value);
							} else {
								Game.itemManager.RemoveQuestItem(itemTypeUID, value, true, false, Game.player.CurrentNodeId);
							}
							dlgCommands = dlgCommands.Replace("{itemCount}", value.ToString());
							PerformAction(nodeId, dlgCommands);
							updateEventPanel = true;
							_modalSubdialogResult = true;
						}
						_inModalSubdialog = false;
						_proceedAfterVariant(_currentNodeId);
					});
				}
			}
			else if (command == "cbconfiscation" && rawArgs.Length == 1) {
				var cb = Game.economyManager.contraband;
				if (cb != null && _argPerson.org.Org != null) {
					cb.PerformActionsOnRoad(_argPerson.org.Org);
				}
			}
			else if (command == "wantedconfiscation" && rawArgs.Length >= 1) {
				var cb = Game.economyManager.contraband;
				if (cb != null && _argPerson.org.Org != null) {
					// The optional probability is a percentage, so 40 becomes 0.4; the default is
					// wantedRange.max.
					var probability = rawArgs.Length > 1 ? System.Convert.ToSingle(rawArgs[1]) / 100f : OrganizationManager.options.wantedRange.max;
					cb.RemoveWantedPersonsFromTrain(_argPerson.org.Org, probability);
				}
			}
			else if (command == "startscene" && rawArgs.Length == 2) {
				var sceneName = rawArgs[1];
				Game.wmNodeManager.LastVisitedStationSceneName = sceneName;
				// The scene name also serves as the town name used to set the player's current
				// node.
				Game.player.CurrentNodeId = WorldMap.TownIdByName(sceneName);
				NUScreenLoader.LoadScene(sceneName);
				Game.ResumeTime();
			}
			else if (command == "prefacedone" && rawArgs.Length == 1) {
				Debug.Log("ShowPrefaceScene flag cleared");
				Options.ShowPrefaceScene = false;
				Options.Save();
			}
			else if (command == "gameover" && rawArgs.Length == 2) {
				var dlgType = System.Convert.ToInt32(rawArgs[1]);
				// Clamps the type into the enum's index range; with 3 types, 7 becomes 2.
				dlgType = Mathf.Clamp(dlgType, 0, System.Enum.GetValues(typeof(NUGameOverDialog.EType)).Length - 1);
				UIManager.instance.GameOverDialog.Show((NUGameOverDialog.EType)dlgType);
				Stop(true);
			}
			else if (command == "subscribe" && rawArgs.Length == 2) {
				if (rawArgs[1] == "economynews") {
					var town = Game.wmNodeManager.GetTown(Game.player.CurrentNodeId);
					if (town != null)
						town.Economy.HasSubscription = true;
				}
			}
			else if (command == "unsubscribe" && rawArgs.Length == 2) {
				if (rawArgs[1] == "economynews") {
					var town = Game.wmNodeManager.GetTown(Game.player.CurrentNodeId);
					if (town != null)
						town.Economy.HasSubscription = false;
				}
			}
			else if (command == "startauction" && rawArgs.Length == 2) {
				// Looks the auction up by the index given in AddAuctionFinishers. It stops the
				// chat before starting the auction, and does nothing when the index is out of
				// range or the auction is not allowed.
				var index = System.Convert.ToInt32(rawArgs[1]);
				var auctions = Game.economyManager.auctionManager.GetAuctionListInTown(Game.wmNodeManager.CurrentNodeId);
				if (auctions.Count > index) {
					var auction = auctions[index];
					if (auction != null && auction.IsAllowed) {
						Stop(true);
						auction.Start();
					}
				}
			}
			else if (command == "hidenode" && rawArgs.Length >= 2) {
				// Hides the node id given as the argument for the dialog's person, or for -1
				// without one.
				var personId = _argPerson != null ? _argPerson.UID : -1;
				var nId = nodeId;
				if (rawArgs.Length > 1)
					nId = System.Convert.ToInt32(rawArgs[1]);
				Game.conversationManager.SetNodeHidden(personId, nId, true);
			}
			else if (command == "togglefeature" && rawArgs.Length == 2) {
				var name = rawArgs[1];
				if (name.StartsWith("\"") && name.EndsWith("\"")) {
					name = name.Substring(1, name.Length - 2);
				}
				Game.featureManager.ToggleFeatureValue(new CustomWhatKey(name));
			}
			else if (command == "setfeature" && rawArgs.Length == 3) {
				var name = rawArgs[1];
				if (name.StartsWith("\"") && name.EndsWith("\""))
					name = name.Substring(1, name.Length - 2);
				// "true", "yes" (in any case) and "1" give true; anything else gives false.
				var value = rawArgs[2].ToLower() == "true" || rawArgs[2].ToLower() == "yes" || rawArgs[2] == "1" ? true : false;
				Game.featureManager.SetFeatureValue(new CustomWhatKey(name), value);
			}
			else if (command == "changecounter" && rawArgs.Length == 3) {
				var name = rawArgs[1];
				var value = Convert.ToInt32(rawArgs[2]);
				Game.questManager.ChangeCounter(new QuestCounterRef(name), value);
			}
			else if (command == "setcounter" && rawArgs.Length == 3) {
				var name = rawArgs[1];
				var value = Convert.ToInt32(rawArgs[2]);
				Game.questManager.SetCounter(new QuestCounterRef(name), value);
			}
			else if (command == "return" && rawArgs.Length == 2) {
				// Passes an integer result back to the chat.
				_chat.retValue = Convert.ToInt32(rawArgs[1]);
			}
			else if (command == "notify" && rawArgs.Length == 2) {
				// The text is localized in the Quest category, then quest replacements and
				// arguments are applied before it goes to the info panel.
				var str = rawArgs[1];
				str = str.Localize(ELCategory.Quest);
				str = _replacements.ApplyToText(str, false);
				str = _args.ApplyToText(str, false, good:"#113311", bad:"#551111");
				UIManager.instance.InfoPanel.AddText(str, false);
			} else if (command == "sendmail" && rawArgs.Length == 2) {
				var mailResId = rawArgs[1];
				Game.mailManager.SpawnMail(new MailRef(mailResId), null, false);
			}
			else {
				throw new InvalidDataException("Dialog " + _dialogName + ": unknown command: '" + cmd + "'");
			}
		}

		// Counters are refreshed both before and after the quest update, so _args reflects changes
		// made by the commands and by that update.
		_updateCounterArgs();

		if (UIManager.IsAlive) {
			Game.questManager.Update(true);
			var flagChanges = Game.featureManager.CheckConditions();
			if (updateEventPanel || flagChanges)
				UIManager.instance.UpdateEventPanel(true);
			UIManager.instance.InfoPanel.FlushBuffer();
			UIManager.instance.PanelTrainInfo.UpdateInfo();
		}
		_updateCounterArgs();
	}

	/// <summary>
	/// Tokens of a condition expression; True and False are already-evaluated operands.
	/// </summary>
	enum COp {
		Invalid,
		True,
		False,
		Open,
		Close,
		And,
		Or
	};

	/// <summary>
	/// Tokenizes the expression with NextCOp and gives each token a nesting level. The first token
	/// gets 1; each operand or "(" gets the previous level plus 1, and each operator or ")" the
	/// previous level minus 1. Example: "A &amp; B" gives levels [1, 0, 1]. Convolution then
	/// reduces the tokens. An empty expression yields a single True.
	/// </summary>
	bool ConditionIsOk(int nodeId, string expr, List<string> posExplains = null, List<string> negExplains = null)
	{
		var ops = new List<COp>();
		var pri = new List<int>();
		var col = 0;
		var s = expr;
		while (true) {
			COp op;
			s = NextCOp(nodeId, s, out op, posExplains, negExplains);
			ops.Add(op);
			if (col == 0) {
				pri.Add(1);
			} else {
				var p = pri[col - 1];
				if (op == COp.True || op == COp.False || op == COp.Open) {
					++p;
				} else {
					--p;
				}
				// A level below 0, as in "A & & B" (1, 0, -1), logs an error and stops tokenizing
				// early.
				if (p < 0) {
					Debug.LogError("Dialog: invalid expression: '" + expr + "'");
					break;
				}
				pri.Add(p);
			}
			if (s.Length == 0)
				break;
			++col;
		}

		return Convolution(ops, pri, expr);
	}

	/// <summary>
	/// Repeatedly takes the leftmost token with the highest level, which must be a value. It
	/// combines that value with the next value through an And or Or at the same level, and drops
	/// "(" and ")" around a lone value. It stops when nothing changes; the result is true only if a
	/// single True remains. &amp; and | have equal precedence and reduce left to right: "A &amp; B
	/// | C" is (A &amp; B) | C.
	/// </summary>
	bool Convolution(List<COp> ops, List<int> pri, string expr)
	{
		var result = false;
		for (;;) {
			int m = 0;
			for (var i = 1; i < pri.Count; ++i) {
				if (pri[i] > pri[m])
					m = i;
			}
			// 'Open' or 'Close' should be processed earlier
			if (ops[m] != COp.True && ops [m] != COp.False) {
				Debug.LogError("Dialog: invalid expression: '" + expr + "'");
				return false;
			}
			var op1 = m > 0 ? ops [m - 1] : COp.Invalid;
			var op2 = m < ops.Count - 1 ? ops [m + 1] : COp.Invalid;
			var op3 = m < ops.Count - 2 ? ops [m + 2] : COp.Invalid;
			var modified = false;

			// Evaluate binary operator
			if (op2 == COp.And || op2 == COp.Or) {
				if (op3 == COp.True || op3 == COp.False) {
					// The right operand must sit at the same level, so a value inside parentheses
					// is not combined with one outside.
					if (pri[m + 2] == pri[m]) {
						var l = ops [m] == COp.True ? true : false;
						var r = ops [m + 2] == COp.True ? true : false;
						var v = op2 == COp.And ? l && r : l || r;
						ops.RemoveRange(m + 1, 2);
						pri.RemoveRange(m + 1, 2);
						ops[m] = v ? COp.True : COp.False;
						modified = true;
					}
				}
			}

			// Remove ()
			op2 = m < ops.Count - 1 ? ops[m + 1] : COp.Invalid;
			// "( X )" collapses to X, which keeps the level of the "(", so X can then combine with
			// neighbours at that level.
			if (op1 == COp.Open && op2 == COp.Close) {
				ops[m - 1] = ops[m];
				ops.RemoveRange(m, 2);
				pri.RemoveRange(m, 2);
				modified = true;
			}

			if (!modified) {
				if (ops.Count != 1) {
					Debug.LogError("Dialog: invalid expression: '" + expr + "'");
				} else {
					result = ops [m] == COp.True ? true : false;
				}
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Skips leading spaces, then reads the longest run of operand characters, which include inner
	/// whitespace, quotes, braces, '!' and '@'. That run is evaluated with Value, and its
	/// explanation is filed as positive or negative. Otherwise the single character is read as a
	/// parenthesis, &amp; or |. Example: "QActive q1 &amp; !QCompleted q1" gives an operand, And,
	/// and a second operand.
	/// </summary>
	string NextCOp(int nodeId, string inp, out COp op, List<string> posExplains, List<string> negExplains)
	{
		inp = inp.TrimStart(new char[]{' '});
		if (inp.Length == 0) {
			op = COp.True;
			return inp;
		}
		var id = 0;
		while (id < inp.Length && (char.IsLetterOrDigit(inp[id]) || char.IsWhiteSpace(inp[id]) || inp[id] == '_' || inp[id] == '%' || inp[id] == '.' || inp[id] == '!'
		       || inp[id] == '-' || inp[id] == '+' || inp[id] == '"' || inp[id] == '{' || inp[id] == '}' || inp[id] == '@')) {
			++id;
		}
		var s = inp.Substring(0, id);
		if (s.Length != 0) {
			string explain;
			op = Value(nodeId, s, out explain) ? COp.True : COp.False;
			// The explanation is filed by the final result, which already includes any "!"
			// inversion.
			if (!string.IsNullOrEmpty(explain)) {
				if (op == COp.True && posExplains != null) {
					posExplains.Add(explain);
				} else if (negExplains != null) {
					negExplains.Add(explain);
				}
			}
			return inp.Substring(id);
		}
		var ch = inp[0];
		var key = inp.Substring(1);
		switch (ch) {
		case '(':
			op = COp.Open;
			break;
		case ')':
			op = COp.Close;
			break;
		case '&':
			op = COp.And;
			break;
		case '|':
			op = COp.Or;
			break;
		// Any other character becomes Invalid, which makes Convolution report a malformed
		// expression.
		default:
			op = COp.Invalid;
			break;
		}
		return key;
	}

	/// <summary>
	/// Defaults to the dialog person's organization. An argument starting with "{" is expanded
	/// through the replacements and arguments and unquoted. A non-empty name is then looked up, and
	/// an unknown name throws InvalidDataException.
	/// </summary>
	OrganizationRef _orgFromArg(string arg)
	{
		var org = _argPerson.org;

		if (!string.IsNullOrEmpty(arg)) {
			if (arg.StartsWith("{")) {
				arg = _replacements.ApplyToText(arg, false, false);
				arg = _args.ApplyToText(arg, false, false, good:"#113311", bad:"#551111");
				if (arg.StartsWith("\"") && arg.EndsWith("\"")) {
					arg = arg.Substring(1, arg.Length - 2);
				}
			}
			if (!string.IsNullOrEmpty(arg)) {
				var oum = Game.orgManager.OrgByName(arg);
				if (oum == null) {
					throw new InvalidDataException("Dialog " + _dialogName + ": unknown organization: '" + arg + "'");
				}
				org = oum.GetRef();
			}
		}

		return org;
	}

	/// <summary>
	/// Evaluates one condition word sequence, such as "qactive q1.2" or "!hasmoney 100". Words are
	/// split on whitespace with quotes kept and then stripped, and a leading "!" inverts the
	/// result. An unknown condition throws InvalidDataException. explain is the text shown next to
	/// pickable answers and may stay empty.
	/// </summary>
	bool Value(int nodeId, string condition, out string explain)
	{
		explain = string.Empty;
		if (string.IsNullOrEmpty(condition))
			return true;
		var chunks = QuotedSplit(condition, Delimiters);
		if (chunks.Length == 0)
			return true;
		for (var i = 0; i < chunks.Length; ++i) {
			var chunk = chunks[i];
			if (chunk.StartsWith("\"") && chunk.EndsWith("\"")) {
				chunks[i] = chunk.Substring(1, chunk.Length - 2);
			}
		}
		// "!" is read only from the start of the first word.
		var inverted = chunks[0].StartsWith("!");
		if (inverted)
			chunks[0] = chunks[0].Substring(1);
		var val = false;
		var cmd = chunks[0].ToLower();
		if (cmd == "canbehired") {
			explain = "Person can be hired".Localize(ELCategory.Person);
			val = _argPerson != null && _argPerson.CanBeHired;
		}
		else if (cmd == "canbedismissed") {
			explain = "Person can be fired".Localize(ELCategory.Person);
			val = _argPerson != null && _argPerson.IsTeammate && _argPerson != Game.personPool.Hero();
		}
		else if (cmd == "controlled") {
			explain = "Person is controlled".Localize(ELCategory.Person);
			val = _argPerson != null && _argPerson.character != null && !_argPerson.character.IsAIControlled;
		}
		else if (cmd == "canentertrain") {
			explain = "Person can enter train".Localize(ELCategory.Person);
			val = _argPerson != null && _argPerson.CanEnterTrain;
		}
		else if (cmd == "entrained") {
			explain = "Person is in train".Localize(ELCategory.Person);
			val = _argPerson != null && _argPerson.character != null && _argPerson.character.IsConnectedToCarriage;
		}
		else if (cmd == "alreadytalkedto") {
			explain = "Person has already been talked to us".Localize(ELCategory.Person);
			val = _argPerson != null && (_argPerson.group & Person.EGroup.TalkedTo) != 0;
		}
		else if (cmd == "personisdead" && chunks.Length == 2) {
			var personId = Convert.ToInt32(chunks[1]);
			val = Game.personPool.PersonIsDead(personId);
		}
		else if (cmd == "cbcanbefound") {
			var contrabandCanBeFound = _args.Value<VValueBool>("contrabandCanBeFound", true).value;
			var contrabandFindProbability = _args.Value<VValueString>("contrabandFindProbability", true).value;
			explain = "Contraband can be found".Localize(ELCategory.Person) + " " + contrabandFindProbability;
			val = contrabandCanBeFound;
		}
		else if (cmd == "wantedcanbefound") {
			var wantedCanBeFound = _args.Value<VValueBool>("wantedCanBeFound", true).value;
			var wantedFindProbability = _args.Value<VValueString>("wantedFindProbability", true).value;
			explain = "Wanted can be found".Localize(ELCategory.Person) + " " + wantedFindProbability;
			val = wantedCanBeFound;
		}
		else if (cmd == "cbfound") {
			explain = "Contraband found".Localize(ELCategory.Person);
			var cb = Game.economyManager.contraband;
			if (cb != null)
				val = cb.GoodsDetected;
		}
		else if (cmd == "wantedfound") {
			explain = "Wanted found".Localize(ELCategory.Person);
			var cb = Game.economyManager.contraband;
			if (cb != null)
				val = cb.WantedDetected;
		}
		else if (cmd == "freshnewspaper") {
			explain = "Fresh Newspaper".Localize(ELCategory.Person);
			val = true;
		}
		else if (cmd == "freepassengerspace") {
			// The seat count is optional and defaults to 1; it also picks the singular or plural
			// explanation.
			var neededSpace = chunks.Length > 1 ? Convert.ToInt32(chunks[1]) : 1;
			if (neededSpace > 1)
				explain = "Have {count} free passenger seats".Localize(ELCategory.Person).Replace("{count}", neededSpace.ToString());
			else
				explain = "Have free passenger seat".Localize(ELCategory.Person);
			val = Train.userTrain != null && Train.userTrain.MaxPassengersCount - Train.userTrain.PassengersCount >= neededSpace;
		}
		else if (cmd == "heroisaround") {
			explain = "Hero is around".Localize(ELCategory.Person);
			val = Game.personPool.Hero().IsBeside(_argPerson);
		}
		else if (cmd == "personisaround" && chunks.Length >= 2) {
			var personId = Convert.ToInt32(chunks[1]);
			var person = Game.personPool.PersonById(personId);
			if (person == null)
				return false;
			explain = "{personName} is around".Localize(ELCategory.Person).Replace("{personName}", person.LocalizedName);
			val = person.IsBeside(_argPerson);
		}
		else if (cmd == "freeteamspace") {
			var neededSpace = chunks.Length > 1 ? Convert.ToInt32(chunks[1]) : 1;
			if (neededSpace > 1)
				explain = "Have {count} free space for teammates".Localize(ELCategory.Person).Replace("{count}", neededSpace.ToString());
			else
				explain = "Have free space for teammate".Localize(ELCategory.Person);
			val = Train.userTrain != null && Train.userTrain.TeamVacancies >= neededSpace;
		}
		else if (cmd == "freecargospace") {
			var neededSpace = chunks.Length > 1 ? Convert.ToInt32(chunks[1]) : 1;
			explain = "Have {count} free cargo space".Localize(ELCategory.Person).Replace("{count}", neededSpace.ToString());
			val = Train.userTrain != null && Train.userTrain.FreeCargoSpace >= neededSpace;
		}
		else if (cmd == "town" && chunks.Length >= 2) {
			if (!Game.IsStation)
				return false;
			var townName = chunks[1];
			// Joins the remaining words back into a name, so "town New York" compares with "New
			// York".
			for (var i = 2; i < chunks.Length; ++i) {
				townName = townName + " " + chunks[i];
			}
			explain = "We are in {townName}".Localize(ELCategory.Person).Replace("{townName}", townName.Localize(ELCategory.Name));
			val = Game.wmNodeManager.LastVisitedStationSceneName == townName;
		}
		else if (cmd == "quntaken" && chunks.Length == 2) {
			var q = Game.questManager.QuestById(chunks[1]);
			val = q != null && q.IsUntaken;
		}
		else if (cmd == "qcanbetaken" && chunks.Length == 2) {
			var q = Game.questManager.QuestById(chunks[1]);
			val = q != null && q.CanBeTaken;
		}
		else if (cmd == "qactive" && chunks.Length == 2) {
			// "qactive q1.2" is true only if q1 is active and phase 2 is among its current phases.
			// A phase outside the quest's range gives false.
			var subChunks = chunks[1].Split(new char[]{'.'});
			var phaseIndex = subChunks.Length > 1 ? Convert.ToInt32(subChunks[1]) : -1;
			var q = Game.questManager.QuestById(subChunks[0]);
			if (q == null)
				return false;
			if (phaseIndex != -1 && phaseIndex >= q.phases.Count)
				return false;
			val = q.State == Quest.EState.Active;
			val &= phaseIndex == -1 || q.currentPhaseIndices.Contains(phaseIndex);
		}
		else if (cmd == "qoverdue" && chunks.Length == 2) {
			var q = Game.questManager.QuestById(chunks[1]);
			val = q != null && q.IsOverdue;
		}
		else if (cmd == "qdone" && chunks.Length == 2) {
			var s = Game.questManager.QuestState(chunks[1]);
			val = s == Quest.EState.Completed || s == Quest.EState.Failed;
		}
		else if (cmd == "qcompleted" && chunks.Length == 2) {
			int phase, step;
			var q = ParseQuestId(chunks[1], out phase, out step);
			if (q == null)
				return false;
			// Mirrors completeq: a step checks IsOk, a phase checks completed, and a bare quest
			// checks the Completed state.
			if (phase != -1) {
				if (step != -1) {
					val = q.phases[phase].steps[step].IsOk;
				} else {
					val = q.phases[phase].completed;
				}
			} else {
				val = q.State == Quest.EState.Completed;
			}
		}
		else if (cmd == "qfailed" && chunks.Length == 2) {
			var s = Game.questManager.QuestState(chunks[1]);
			val = s == Quest.EState.Failed;
		}
		else if (cmd == "qready" && chunks.Length == 2) {
			var subChunks = chunks[1].Split(new char[]{'.'});
			var phaseIndex = subChunks.Length > 1 ? Convert.ToInt32(subChunks[1]) : -1;
			var q = Game.questManager.QuestById(subChunks[0]);
			if (q == null)
				return false;
			if (phaseIndex != -1 && phaseIndex >= q.phases.Count)
				return false;
			// Without a phase it asks whether the whole quest is ready; with one, whether that
			// phase can be completed.
			val = phaseIndex == -1 ? q.IsReady : q.phases[phaseIndex].CanBeCompleted(q);
		}
		else if (cmd == "townqlistempty") {
			if (Station.Instance != null) {
				var filter = chunks.Length == 2 ? chunks[1] : null;
				val = Game.questManager.ShownQuestsInTown(Station.Instance.CurrentTown.Name, filter).Count == 0;
			}
		}
		else if (cmd == "orgqlistempty" && chunks.Length == 2) {
			var s = Game.questManager.OrganizationQuests(chunks[1]);
			val = s.Count == 0;
		}
		else if (cmd == "attitudebetween" && chunks.Length >= 3) {
			if (_argPerson == null)
				return false;
			var min = Convert.ToInt32(chunks[1]);
			var max = Convert.ToInt32(chunks[2]);
			// Reversed bounds are swapped, so "attitudebetween 50 10" tests 10 to 50.
			if (min > max)
				MathHelper.Swap(ref min, ref max);
			var org = _orgFromArg(chunks.Length > 3 ? chunks[3] : null);
			var personAttitude = org.UIAttitude();
			explain = "{orgName} attitude is between {minNumber} and {maxNumber}".Localize(ELCategory.Person);
			explain = explain.Replace("{orgName}", org.IsValid ? org.LocalizedName : _argPerson.LocalizedName);
			explain = explain.Replace("{minNumber}", min.ToString());
			explain = explain.Replace("{maxNumber}", max.ToString());
			val = personAttitude >= min && personAttitude <= max;
		}
		else if (cmd == "attitudeatleast" && chunks.Length >= 2) {
			if (_argPerson == null)
				return false;
			var aMin = Convert.ToInt32(chunks[1]);
			var org = _orgFromArg(chunks.Length > 2 ? chunks[2] : null);
			var personAttitude = org.UIAttitude();
			explain = "{orgName} attitude at least {number}".Localize(ELCategory.Person);
			explain = explain.Replace("{orgName}", org.IsValid ? org.LocalizedName : _argPerson.LocalizedName);
			explain = explain.Replace("{number}", aMin.ToString());
			val = personAttitude >= aMin;
		}
		else if (cmd == "attitudelessthan" && chunks.Length >= 2) {
			if (_argPerson == null)
				return false;
			var aMax = Convert.ToInt32(chunks[1]);
			var org = _orgFromArg(chunks.Length > 2 ? chunks[2] : null);
			var personAttitude = org.UIAttitude();
			explain = "{orgName} attitude less than {number}".Localize(ELCategory.Person);
			explain = explain.Replace("{orgName}", org.IsValid ? org.LocalizedName : _argPerson.LocalizedName);
			explain = explain.Replace("{number}", aMax.ToString());
			val = personAttitude < aMax;
		}
		else if (cmd == "counterbetween" && chunks.Length >= 4) {
			var name = chunks[1];
			var min = Convert.ToInt32(chunks[2]);
			var max = Convert.ToInt32(chunks[3]);
			if (min > max)
				MathHelper.Swap(ref min, ref max);
			var counter = Game.questManager.CounterValue(new QuestCounterRef(name));
			val = counter >= min && counter <= max;
		}
		else if (cmd == "counteratleast" && chunks.Length >= 3) {
			var name = chunks[1];
			var min = Convert.ToInt32(chunks[2]);
			var counter = Game.questManager.CounterValue(new QuestCounterRef(name));
			val = counter >= min;
		}
		else if (cmd == "counterlessthan" && chunks.Length >= 3) {
			var name = chunks[1];
			var max = Convert.ToInt32(chunks[2]);
			var counter = Game.questManager.CounterValue(new QuestCounterRef(name));
			val = counter < max;
		}
		else if (cmd == "cangetitem") {
			var chest = Game.player.HeroChest;
			val = chest != null && chest.CanAddItem();
		}
		else if (cmd == "hasitem" && chunks.Length >= 2) {
			var itemId = Convert.ToInt32(chunks[1]);
			var itemData = ItemDataBase.GetItem(itemId);
			if (itemData == null)
				return false;
			// The count uses the same digit rule as obtainitem and defaults to 1.
			var itemCount = chunks.Length > 2 && char.IsDigit(chunks[2][0]) ? Convert.ToInt32(chunks[2]) : 1;
			var itemHave = 0;
			if (itemData.itemType == EItemType.EconomyItem) {
				var itemAvailHave = 0;
				var goodsInTown = Game.itemManager.PlayerGoodsInTown(Game.player.CurrentNodeId, false);
				foreach (var goods in goodsInTown) {
					foreach (var goodId in goods.Value) {
						var good = Game.itemManager.ItemById(goodId);
						if (good.BaseTypeID == itemId) {
							itemAvailHave += 1;
						}
					}
				}
				itemHave += itemAvailHave;
			} else {
				var avail = Game.itemManager.AvailableQuestItems(itemId, itemCount, false, Game.player.CurrentNodeId);
				itemHave += Game.itemManager.ItemCount(avail);
			}
			// If the carriage check passes for the full count, the full count is added on top of
			// the items counted above.
			if (QuestCheck.HasCarriage(itemId, itemCount, true).IsOk) {
				itemHave += itemCount;
			}

			explain = "Have {number} of {itemName}".Localize(ELCategory.Person).Replace("{number}", itemCount.ToString()).Replace("{itemName}", itemData.name.Localize(ELCategory.Name)); 
			val = itemHave >= itemCount;
		}
		else if (cmd == "hasmoney" && chunks.Length == 2) {
			var wantedMoney = Convert.ToSingle(chunks[1]);
			explain = "Have {money}".Localize(ELCategory.Person).Replace("{money}", UIHelper.MoneyToString(wantedMoney, true, false, false));
			val = Game.player.Money >= wantedMoney;
		}
		else if (cmd == "hasshares" && chunks.Length == 2) {
			var wantedShares = Convert.ToInt32(chunks[1]);
			var hasShares = Game.economyManager.shareManager.WalterShares();
			val = hasShares >= wantedShares;
		}
		else if (cmd == "hascredit" && chunks.Length == 1) {
			var cb = _chat.GetCurrentBank();
			val = cb != null && cb.CurrentCredit != null;
			// The explanation text follows the "!" prefix, so "!hascredit" explains "Have no taken
			// loans".
			explain = inverted ? "Have no taken loans".Localize(ELCategory.Person) : "Have taken loans".Localize(ELCategory.Person);
		}
		else if (cmd == "canreturncredit" && chunks.Length == 1) {
			var cb = _chat.GetCurrentBank();
			val = cb != null && cb.CurrentCredit != null && cb.CurrentCredit.CanClose;
		}
		else if (cmd == "hasdeposit" && chunks.Length == 1) {
			var cb = _chat.GetCurrentBank();
			val = cb != null && cb.CurrentDeposit != null;
			explain = inverted ? "Have no deposits".Localize(ELCategory.Person) : "Have deposits".Localize(ELCategory.Person);
		}
		else if (cmd == "canwithdrawdeposit" && chunks.Length == 1) {
			var cb = _chat.GetCurrentBank();
			val = cb != null && cb.CurrentDeposit != null && cb.CurrentDeposit.CanClose;
			explain = "Deposit term has ended".Localize(ELCategory.Person);
		}
		else if (cmd == "cangetcredit" && chunks.Length == 1) {
			var cb = _chat.GetCurrentBank();
			val = cb != null && cb.CanGiveCredit;
			if (cb != null) {
				var org = cb.Owner;
				var attitudeMin = Organization.UIAttitude(OrganizationManager.options.bankLoan.min);
				explain = "{orgName} attitude at least {number}".Localize(ELCategory.Person);
				// An owner id of -1 means no organization, and the person's name is shown instead.
				explain = explain.Replace("{orgName}", org.id != -1 ? org.Org.LocalizedName : _argPerson.LocalizedName);
				explain = explain.Replace("{number}", UIHelper.NumberWithSignToString(attitudeMin, "0"));
			}
		}
		else if (cmd == "canputdeposit" && chunks.Length == 1) {
			var cb = _chat.GetCurrentBank();
			val = cb != null && cb.CanPutDeposit;
			if (cb != null) {
				var org = cb.Owner;
				var attitudeMin = Organization.UIAttitude(OrganizationManager.options.bankDeposit.min);
				explain = "{orgName} attitude at least {number}".Localize(ELCategory.Person);
				explain = explain.Replace("{orgName}", org.id != -1 ? org.Org.LocalizedName : _argPerson.LocalizedName);
				explain = explain.Replace("{number}", UIHelper.NumberWithSignToString(attitudeMin, "0"));
			}
		}
		else if (cmd == "hardcoremode" && chunks.Length == 1) {
			val = (Game.player.DifficultyFlags & EHardcoreOptions.NoSaves) != 0;
		}
		else if (cmd == "sandboxmode" && chunks.Length == 1) {
			val = Game.Instance.IsSandBox;
		}
		else if (cmd == "jailexists" && chunks.Length == 1) {
			val = !Game.jailManager.IsJailNullOrEmpty();
		}
		else if (cmd == "auctionexists" && chunks.Length == 1) {
			var values = Game.economyManager.auctionManager.GetAuctionListInTown(Game.wmNodeManager.CurrentNodeId);
			val = values.Count > 0;
		}
		else if (cmd == "auctioncanparticipate" && chunks.Length == 2) {
			var index = System.Convert.ToInt32(chunks[1]);
			var auctions = Game.economyManager.auctionManager.GetAuctionListInTown(Game.wmNodeManager.CurrentNodeId);
			if (auctions.Count > index) {
				var auction = auctions[index];
				explain = "Have {money}".Localize(ELCategory.Person).Replace("{money}", UIHelper.MoneyToString(auction.PriceStart, true, false, false));
				val = auction.IsAllowed;
			}
		}
		else if (cmd == "subscribed" && chunks.Length == 2) {
			if (chunks[1] == "economynews") {
				var town = Game.wmNodeManager.GetTown(Game.player.CurrentNodeId);
				if (town != null)
					val = town.Economy.HasSubscription;
			}
		}
		else if (cmd == "nodehidden") {
			var personId = _argPerson != null ? _argPerson.UID : -1;
			var nId = nodeId;
			if (chunks.Length > 1)
				nId = Convert.ToInt32(chunks[1]);
			val = Game.conversationManager.IsNodeHidden(personId, nId, false);
		}
		else if (cmd == "giveitemdone") {
			val = _modalSubdialogResult;
		}
		else if (cmd == "if" && chunks.Length == 2) {
			val = (chunks[1] == "true");
		}
		else if (cmd == "nameis" && chunks.Length >= 2) {
			// Joins the remaining words, as for town, and compares the result with the dialog's
			// name.
			var str = chunks[1];
			for (var i = 2; i < chunks.Length; ++i) {
				str = str + " " + chunks[i];
			}
			val = !string.IsNullOrEmpty(_argName) && _argName == str;
		}
		else if (char.IsDigit(chunks[0][0]) && chunks[0].EndsWith("%") && chunks.Length == 1) {
			var p = Convert.ToInt32(chunks[0].TrimEnd(new char[]{'%'}));
			val = Game.random.Range(1, 100) <= p;
		}
		else {
			throw new InvalidDataException("Dialog " + _dialogName + ": unknown condition: '" + condition + "'");
		}
		if (inverted)
			val = !val;
		return val;
	}

	/// <summary>
	/// Replaces a "{#word}" match with the random town name for "#word", localized and colored.
	/// </summary>
	string _rndTownBracketsMatchFound(System.Text.RegularExpressions.Match m)
	{
		if (m.Groups.Count != 2) {
			return string.Empty;
		}
		var v = "#" + m.Groups[1].Value;
		return Game.personPool.RandomTownNameById(v).Localize(ELCategory.Name).SetColor("#113311");
	}

	/// <summary>
	/// Matches "{#" followed by a word and "}"; the named group is group 1, which is why the
	/// handler checks for two groups.
	/// </summary>
	System.Text.RegularExpressions.Regex randomTownBracketsPattern = new System.Text.RegularExpressions.Regex(@"{#\b(?<word>\w+)}");

	/// <summary>
	/// Matches a parenthesized part at the very end of the text, with an optional final period. In
	/// "Hi (smiles)." the match is "(smiles).", so the period is dropped by the replacement.
	/// </summary>
	System.Text.RegularExpressions.Regex coloredActionBracketsPattern = new System.Text.RegularExpressions.Regex(@"\((.+)\)\.?$");

	/// <summary>
	/// Wraps the bracketed text, parentheses included, in the dialog parenthesis format and
	/// converts it to rich text.
	/// </summary>
	string _coloredActionBracketsMatchFound(System.Text.RegularExpressions.Match m)
	{
		if (m.Groups.Count != 2) {
			return m.ToString();
		}
		return ("{" + SpecialModifiersGUI.Context.dialogParenthesisFormat + "#(" + m.Groups[1] + ")}").GetRTF();
	}

	/// <summary>
	/// Expands placeholders in this order: localize (only when recolor), {name}, {personprice},
	/// phrases, quest replacements, trailing parentheses (only with recolor and the third flag),
	/// {#town}, and finally the arguments. With recolor false, values come out plain for conditions
	/// and actions: for example, a hire price of 150.7 becomes "150" instead of a formatted money
	/// string.
	/// </summary>
	string TranslateText(string text, bool recolor = true, bool preocessParenthesis = false)
	{
		if (string.IsNullOrEmpty(text))
			return string.Empty;
		var deepOrange = UIHelper.ClrHighlightDarkHex;
		var str = recolor ? text.Localize(ELCategory.Quest) : text;
		// Without a person, {personprice} becomes the localized phrase "some money".
		var priceForHire = _argPerson != null ? (recolor ? UIHelper.MoneyToString(_argPerson.priceForHire, true, false, false) : ((int)_argPerson.priceForHire).ToString()) : "some money".Localize(ELCategory.Quest);
		str = str.SmartReplace("{name}", recolor ? UIHelper.LocalizedPersonName(_argName).SetColor(deepOrange) : _argName);
		str = str.SmartReplace("{personprice}", recolor ? priceForHire.SetColor(deepOrange) : priceForHire);
		str = DialogPhrases.ApplyPhrases(str);
		// Lets the replacement set pick up values from bracketed placeholders in this text before
		// they are applied.
		_replacements.ExpandByBracketedValues(str);
		str = _replacements.ApplyToText(str, recolor, recolor);
		if (recolor && preocessParenthesis) {
			str = coloredActionBracketsPattern.Replace(str, _coloredActionBracketsMatchFound);
		}
		str = randomTownBracketsPattern.Replace(str, _rndTownBracketsMatchFound);
		str = _args.ApplyToText(str, recolor, recolor, good:deepOrange, bad:"#551111");
		return str;
	}

	/// <summary>
	/// Joins ids with commas and no spaces; null or empty input gives an empty string.
	/// </summary>
	static string NodesArrayToString(int[] nodes)
	{
		var s = string.Empty;
		if (nodes != null && nodes.Length > 0) {
			for (var i = 0; i < nodes.Length; ++i) {
				s = s + nodes[i];
				if (i < nodes.Length - 1) {
					s = s + ",";
				}
			}
		}
		return s;
	}

	/// <summary>
	/// Reverses NodesArrayToString: "3,7" gives [3, 7], and null or empty gives null. int.Parse
	/// throws on any part that is not a number.
	/// </summary>
	static int[] NodesArrayFromString(string s)
	{
		if (string.IsNullOrEmpty(s))
			return null;
		var idsSet = s.Split(","[0]);
		var array = new int[idsSet.Length];
		for (var i = 0; i < array.Length; ++i) {
			array[i] = int.Parse(idsSet [i]);
		}
		return array;
	}

	/// <summary>
	/// Splits on the given delimiters (by default the same whitespace as Delimiters) except inside
	/// double quotes. Text is cut at every quote; even pieces lie outside quotes and their
	/// delimiters become a marker character, while odd pieces get their quotes back. The joined
	/// text is split on the marker with empty entries dropped. Example: `notify "a b" x` gives
	/// [notify, "a b", x], quotes kept. An unclosed quote runs to the end: `a "b c` gives [a, "b
	/// c"].
	/// </summary>
	public static string[] QuotedSplit(string s, char[] delims = null)
	{
		if (delims == null)
			delims = new char[]{' ', '\r', '\n', '\t'};

		var hyper = new char[] { (char)1 };
		var quoted = s.Split("\"".ToCharArray());
		var hypered = string.Empty;
		for (var i = 0; i < quoted.Length; ++i) {
			if (i % 2 == 0) {
				// Outside of quotes
				var ca = quoted[i].ToCharArray();
				for (int j = 0, max = ca.Length; j != max; ++j) {
					foreach (var d in delims) {
						if (ca[j] == d) {
							ca[j] = (char)1;
							break;
						}
					}
				}
				quoted[i] = new string(ca);
			} else {
				// Between quotes
				quoted[i] = "\"" + quoted[i] + "\"";
			}
			hypered += quoted[i];
		}

		return hypered.Split(hyper, StringSplitOptions.RemoveEmptyEntries);
	}
}
