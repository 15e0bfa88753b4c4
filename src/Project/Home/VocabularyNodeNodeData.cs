namespace Project.Home
{
	/// <summary>
	/// One row of the vocabulary book: a word with its reading and sound, or the label row that heads a letter.
	/// </summary>
	public class VocabularyNodeNodeData
	{
		/// <summary>NormalOff: a closed word row; NormalOn: a word row opened to its details; lavel: a letter's label row.</summary>
		public enum Status
		{
			NormalOn,
			NormalOff,
			lavel,
		}

		public int isID;
		public string isEn;
		public string isJp;
		public string isEnSound;
		public string fileName;
		public Status isStatus;
	}
}
