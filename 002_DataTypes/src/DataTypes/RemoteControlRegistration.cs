/*
 * A remote control's token plus its protocol version number.
 */
namespace CYTEVIO.DataTypes
{
    public class RemoteControlRegistration
    {
        public string Token { get; set; }

        public int ProtocolVersion { get; set; }
    }
}
