namespace Garnovia
{
	/// <summary>
	/// Intervaller i millisekunder
	/// </summary>
	public class Interval
	{
		/// <summary>Hvor ofte innboksen skannes etter nye filer</summary>
		public const int Insert=2000;
	}
}
