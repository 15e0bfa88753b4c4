namespace Project.Common
{
	public partial class WebApiManager
	{
		/// <summary>An organisation login's reply: the affiliations a learner may study in.</summary>
		public class OrganizationLoginResponse
		{
			/// <summary>An affiliation as the study's list shows it.</summary>
			public class AffiliationClass
			{
				public string affiliationName;
				public int fontId;
			}
		}

		/// <summary>The second form of an organisation login's reply, used when registering an affiliation.</summary>
		public class OrganizationLoginResponse2
		{
			/// <summary>An affiliation with the name of its organisation.</summary>
			public class AffiliationClass2
			{
				public string OrganizationName;
				public string affiliationName;
			}
		}
	}
}
