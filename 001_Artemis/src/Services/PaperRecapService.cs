using Newtonsoft.Json;

using Sarah.Models;
namespace Artemis.Services;



/// <summary>
/// A recapitulation panel component that the service drives.
/// </summary>
public interface IPaperRecapComponent
{
    /// <summary>
    /// Do otwierania panelu
    /// </summary>
    /// <param name="args"></param>
    public void OpenRecapitulation(OpenPaperRecapArgs args);

    /// <summary>
    /// Do zamykania panelu
    /// </summary>
    public void CloseRecapitulation();

    /// <summary>
    /// Czy tego typu komponent dostępny
    /// </summary>
    bool Visible { get; }
}

public interface IPaperRecapService
{
    /// <summary>
    /// The component currently registered to show the panel; it is null until one is set.
    /// </summary>
    IPaperRecapComponent? RecapComponent { get; set; }

    /// <summary>
    /// Do otwierania panelu
    /// </summary>
    /// <param name="args"></param>
    void OpenRecapitulation(OpenPaperRecapArgs args);

    /// <summary>
    /// Do zamykania panelu
    /// </summary>    
    public void CloseRecapitulation();


    /// <summary>
    /// Returns whether the recapitulation panel is currently open.
    /// </summary>
    public bool IsOpenRecapitulation();
}
