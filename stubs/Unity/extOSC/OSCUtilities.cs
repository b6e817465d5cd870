// Stand-in for extOSC's OSCUtilities: reading a message's first value as text.
namespace extOSC
{
    public static class OSCUtilities
    {
        /// <summary>
        /// True when the message's first argument is a string; it is given out in value.
        /// </summary>
        public static bool ToString(OSCMessage message, out string value)
        {
            if (message == null)
            {
                value = null;
                return false;
            }
            return message.ToString(out value);
        }
    }
}
