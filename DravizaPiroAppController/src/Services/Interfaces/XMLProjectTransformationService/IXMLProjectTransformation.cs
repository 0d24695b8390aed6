namespace Draviza.Piro.AppController.Services.Interfaces.XMLProjectTransformationService
{
    /// <summary>
    /// One transformation of the project XML, exported through MEF and collected by the
    /// transformation service.
    /// </summary>
    public interface IXMLProjectTransformation
    {
    }
}
