namespace MultiNetworkInterfaceLib
{
    /// <summary>
    /// One IPv4 address of a network card, as MultiNetwork.SearchNetwork finds it.
    /// </summary>
    public class InterfaceModel
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string MAC { get; set; }
    }
}
