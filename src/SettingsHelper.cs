namespace Interrogator
{
    public static class SettingsHelper
    {
        public static string GetSettingsValue(uint gatewayHandle, string key)
        {
            // A value longer than the 20-character buffer is re-read at the size reported, as in
            // GetSettingsSubTree.
            System.Text.StringBuilder value = new System.Text.StringBuilder(20);
            int size = 0;
            int status = ConnectGWFunctions.SettingsGet(gatewayHandle, key, value, 20, ref size);
            if (20 < size)
            {
                value = new System.Text.StringBuilder(size);
                status = ConnectGWFunctions.SettingsGet(gatewayHandle, key, value, size, ref size);
            }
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
        /// Writes a marker value and reads it back to test whether the key is writable. A value
        /// the key held before is written back afterwards.
        /// </summary>
        public static bool TestSet(uint gatewayHandle, string key)
        {
            string oldValue = GetSettingsValue(gatewayHandle, key);
            ConnectGWFunctions.SettingsSet(gatewayHandle, key, "TestValue");
            System.Text.StringBuilder value = new System.Text.StringBuilder(10);
            int size = 0;
            ConnectGWFunctions.SettingsGet(gatewayHandle, key, value, 10, ref size);
            if (oldValue != null)
                ConnectGWFunctions.SettingsSet(gatewayHandle, key, oldValue);
            if (value.ToString() == "TestValue")
                return true;
            else
                return false;
        }
        
        public static int GetSettingsChildrenCount(uint gatewayHandle, string key)
        {
            int status = 0;
            int numOfChildren = 0;
            status = ConnectGWFunctions.SettingsGetNumChildren(gatewayHandle, key, ref numOfChildren);
            return numOfChildren;
        }

    }
}
