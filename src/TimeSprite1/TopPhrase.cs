namespace TimeSprite1
{
	/// <summary>
	/// A phrase found at the start or end of window titles, with its count
	/// </summary>
	public class TopPhrase
	{
		bool start;
		public string Phrase;
		public int count;

		public bool Start
		{
			get
			{
				return start;
			}
			set
			{
				start = value;
			}
		}
		/// <summary>
		/// End is the inverse of Start and both share one flag, so setting either overwrites the
		/// other.
		/// </summary>
		public bool End
		{
			get
			{
				return (!start);
			}
			set
			{
				start = !value;
			}
		}
	}
}
