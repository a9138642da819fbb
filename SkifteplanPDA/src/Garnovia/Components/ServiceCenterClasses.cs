namespace Garnovia.Components
{
	/// <summary>
	/// This class is used in combo boxes to manipulate vessel names. It encapsulates a simple class with an Id and a textual representation of the Id.
	/// </summary>
	public class StringShort
	{
		/// <summary>
		/// No ToString or Equals override, so a combo box shows the type name unless DisplayMember
		/// is Text, and two items with the same Value still compare unequal.
		/// </summary>
		public StringShort(short Value, string Text)
		{
			_text = Text;
			_value = Value;
		}

		public short Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}
		
		/// <summary>
		/// The constructor overwrites this default, so Text is null when null is passed in.
		/// </summary>
		private string _text = string.Empty;
		private short _value = 0;
	}

	/// <summary>
	/// This class is used in combo boxes to manipulate part periods. 
	/// </summary>
	public class StringLong
	{
		public StringLong(long Value, string Text)
		{
			_text = Text;
			_value = Value;
		}

		public long Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		private string _text = string.Empty;
		private long _value = 0;

	}

	/// <summary>
	/// This class is used in combo boxes to manipulate vessel names. It encapsulates a simple class with an Id and a textual representation of the Id.
	/// </summary>
	public class StringInt
	{
		public StringInt(int Value, string Text)
		{
			_text = Text;
			_value = Value;
		}

		public int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}
		
		private string _text = string.Empty;
		private int _value = 0;
	}
}
