/*
 * Holds a single public static default revision string for save-game code.
 */
namespace ModelPart.SaveGame
{
public static class  Subconfig
{
	public static string svnRevDef = "5457";
}
}
