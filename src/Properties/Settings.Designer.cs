// The user settings of SNMP Tester: the folder the log was last saved to.
namespace SNMPTester.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.String LastExportFolder
        {
            get
            {
                return ((global::System.String)(this["LastExportFolder"]));
            }
            set
            {
                this["LastExportFolder"] = value;
            }
        }
    }
}
