using Draviza.Common.Texts;

namespace Draviza.Piro.Services
{
    /// <summary>
    /// Gives the default names of new contents ("Sample", "Mix", ...) in the user's language.
    /// </summary>
    public class TextService
    {
        private static readonly TextService _instance = new TextService();

        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "DefaultNames");

        public static TextService Instance
        {
            get { return _instance; }
        }

        public string GetDefaultNameForToken(string token)
        {
            return _moduleTexts.GetText(token, token);
        }
    }
}
