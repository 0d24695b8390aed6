namespace Draviza.Common.Texts
{
    /// <summary>
    /// The texts of one module of an application, in the language that TextManager has set.
    /// </summary>
    public class ModuleTexts
    {
        private readonly string _application;
        private readonly string _module;

        /// <summary>
        /// The text manager the texts come from.
        /// </summary>
        public TextManager m_oTM = TextManager.GetInstance();

        public ModuleTexts(string application, string module)
        {
            _application = application;
            _module = module;
        }

        public virtual string GetText(string key, string defaultText)
        {
            return m_oTM.FindText(_application, _module, key) ?? defaultText;
        }
    }
}
