namespace Draviza.Common.Texts
{
    /// <summary>
    /// The texts of one module of an application, in the language that TextManager has set.
    /// </summary>
    public class ModuleTexts
    {
        private readonly string _application;
        private readonly string _module;

        public ModuleTexts(string application, string module)
        {
            _application = application;
            _module = module;
        }

        public virtual string GetText(string key, string defaultText)
        {
            return TextManager.GetInstance().FindText(_application, _module, key) ?? defaultText;
        }
    }
}
