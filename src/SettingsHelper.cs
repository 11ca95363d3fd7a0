namespace Interrogator
{
    public static class SettingsHelper
    {
        public static string GetSettingsValue(uint gatewayHandle, string key)
        {
            // The buffer holds 20 characters; a longer value is not re-read at a larger size,
            // unlike GetSettingsSubTree.
            System.Text.StringBuilder value = new System.Text.StringBuilder(20);
            int size = 0;
            int status = ConnectGWFunctions.SettingsGet(gatewayHandle, key, value, 20, ref size);
            if (status == 0)
            {
                return value.ToString();
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Writes a marker value and reads it back to test whether the key is writable. The marker
        /// is left in place afterwards.
        /// </summary>
        public static bool TestSet(uint gatewayHandle, string key)
        {
            ConnectGWFunctions.SettingsSet(gatewayHandle, key, "TestValue");
            System.Text.StringBuilder value = new System.Text.StringBuilder(10);
            int size = 0;
            ConnectGWFunctions.SettingsGet(gatewayHandle, key, value, 10, ref size);
            if (value.ToString() == "TestValue")
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// Returns the call's status code, not the child count that the call fills in.
        /// </summary>
        public static int GetSettingsChildrenCount(uint gatewayHandle, string key)
        {
            int status = 0;
            int numOfChildren = 0;
            status = ConnectGWFunctions.SettingsGetNumChildren(gatewayHandle, key, ref numOfChildren);
            return status;
        }

    }
}
