// Stand-in for the OSC.NET library's OSCMessage: named by an unused delegate (ChatEvent); nothing in it is called.
namespace OSC.NET
{
    public class OSCMessage
    {
    }
}
