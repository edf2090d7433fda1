using System;
using UpgradeWizard.Properties;

namespace UpgradeWizard
{
    /// <summary>
    /// Display names of enum values, read from the resource strings named Enum_&lt;Type&gt;_&lt;Value&gt;.
    /// </summary>
    public static class LocalisedEnumName
    {
        public static string NameForEnum(Enum value)
        {
            string name = Resources.ResourceManager.GetString("Enum_" + value.GetType().Name + "_" + value, Resources.Culture);
            return name ?? value.ToString();
        }
    }
}
