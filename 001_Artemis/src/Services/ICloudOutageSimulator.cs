namespace Artemis.Services
{
    /// <summary>A simulated cloud outage (for trying the program offline); the push channel stays down while it lasts.</summary>
    public interface ICloudOutageSimulator
    {
        bool IsOutageSimulated { get; }
    }
}
