using System.IO;
using Draviza.Common.Texts;
using Xunit;

namespace Draviza.Common.Tests
{
    public class ModuleTextsTests
    {
        [Fact]
        public void ShowsATextInTheUsersLanguage()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            File.WriteAllText(path,
                "<Languages>" +
                "<Language ID=\"0\"><Module Name=\"MainWindow\"><Text Key=\"File\">File</Text></Module></Language>" +
                "<Language ID=\"7\"><Module Name=\"MainWindow\"><Text Key=\"File\">Datei</Text></Module></Language>" +
                "</Languages>");
            TextManager.GetInstance().AddTranslationFile(path, "Piro");
            var texts = new ModuleTextsCache("Piro", "MainWindow");

            TextManager.GetInstance().CurrentLanguageID = 7;
            Assert.Equal("Datei", texts.GetText("File", "default"));
            Assert.Equal("Edit", texts.GetText("Edit", "Edit"));
            Assert.Equal("default", new ModuleTexts("Other", "MainWindow").GetText("File", "default"));

            TextManager.GetInstance().CurrentLanguageID = 0;
            Assert.Equal("File", texts.GetText("File", "default"));
            File.Delete(path);
        }
    }
}
