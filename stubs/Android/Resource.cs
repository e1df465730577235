// Stand-in of the Android API (Mono.Android): the framework resources the app names (android.R).
namespace Android
{
	public partial class Resource
	{
		public partial class Id
		{
			public const int Content = 0x01020002;
			public const int Message = 0x0102000b;
			public const int Text1 = 0x01020014;
			public const int Title = 0x01020016;
			public const int Home = 0x0102002c;
		}

		public partial class Layout
		{
			public const int SimpleListItem1 = 0x01090003;
			public const int SimpleListItemMultipleChoice = 0x01090010;
		}
	}
}
