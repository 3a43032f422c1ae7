namespace ALVORIA.SIPClientWrapper
{
    /// <summary>
    /// The SIP transport the settings choose; SoftphoneEngine maps it onto the SDK's transport.
    /// </summary>
    public enum TransportType { Udp, Tcp, Tls }

    /// <summary>
    /// The NAT traversal the settings choose; SoftphoneEngine maps it onto the SDK's method.
    /// </summary>
    public enum NATTraversalType { None, STUN, TURN, ICE }
}
