// Stand-in for the maker's BaseClasses library, which is not to be had:
// only the Level numbers that FileTriggerCE uses, the same set as Garnovia.Components.Log.Level.
namespace BaseClasses
{
	public class Level : Garnovia.Components.Log.Level
	{
	}
}
