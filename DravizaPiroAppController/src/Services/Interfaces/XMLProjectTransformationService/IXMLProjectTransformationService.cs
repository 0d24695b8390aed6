namespace Draviza.Piro.AppController.Services.Interfaces.XMLProjectTransformationService
{
    /// <summary>
    /// Applies the project XML transformations to the document of a context.
    /// </summary>
    public interface IXMLProjectTransformationService
    {
        void Transform(IXMLProjectTransformationContext context);
    }
}
