/*
 * Minimap part kinds; the last four names reuse earlier values, for example TopDouble equals
 * MidTop, which is 1.
 */
namespace MiniMap
{
	public enum EMinimapPart
	{
		Mid = 0,
		MidTop,
		MidBot,
		SwitchTop,
		SwitchBot,
		Indian,
		Cowboy,
		Bridge,

		SwitchDownSign,
		SwitchUpSign,

        Trap,
        Restriction,
		IndianHorse = Indian,
		AfroHorse = Cowboy,
		TopDouble = MidTop,
		BotDouble = MidBot,
	}
}
