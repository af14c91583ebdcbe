// Resource ids for the resources the code names. A Xamarin.Android build has aapt generate this
// file; here that needs the Android platform and AppCompat resources, which no registry serves.
namespace ReliefCenetersApp.Droid
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int sliding_tabs = 0x7f070000;
            public const int toolbar = 0x7f070001;
        }

        public partial class Layout
        {
            public const int Tabs = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Mipmap
        {
            public const int icon = 0x7f020000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f060000;
        }

        public partial class Xml
        {
            public const int file_paths = 0x7f040000;
        }
    }
}
