namespace Draviza.Piro.AppController.Services.SigningService
{
    /// <summary>
    /// The project file format a signature is made for: the open (plain XML) format or the
    /// program's own dedicated format.
    /// </summary>
    public enum XmlSigningType
    {
        OpenProjectFormat,
        DedicatedProjectFormat
    }
}
