using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using XamlTranslate;
using Xunit;

namespace ICanAnimate2.Tests.Ui
{
    public class TranslationTests
    {
        static CsvTranslationTable Table(string csv)
        {
            return new CsvTranslationTable(new MemoryStream(Encoding.UTF8.GetBytes(csv)));
        }

        static void UseLanguages(string enCsv, string ruCsv)
        {
            var provider = new CsvTranslationProvider();
            provider.AddLanguage(new CultureInfo("en"), Table(enCsv));
            provider.AddLanguage(new CultureInfo("ru"), Table(ruCsv));
            TranslationManager.Instance.TranslationProvider = provider;
        }

        [Fact]
        public void TranslatesAKeyInTheCurrentLanguage()
        {
            UseLanguages("MenuAbout,About\n", "MenuAbout,О программе\n");

            TranslationManager.Instance.CurrentLanguage = new CultureInfo("ru");
            Assert.Equal("О программе", TranslationManager.TranslateString("MenuAbout"));
            TranslationManager.Instance.CurrentLanguage = new CultureInfo("en");
            Assert.Equal("About", TranslationManager.TranslateString("MenuAbout"));
            Assert.Equal(new[] { "en", "ru" }, TranslationManager.Instance.Languages.Select(x => x.Name));
        }

        [Fact]
        public void MissingKeyFallsBackToTheFirstLanguageThenToTheKey()
        {
            UseLanguages("MenuAbout,About\nNavigationClips,Clips\n", "NavigationClips,Клипы\n");
            TranslationManager.Instance.CurrentLanguage = new CultureInfo("ru");

            Assert.Equal("About", TranslationManager.TranslateString("MenuAbout"));
            Assert.Equal("NoSuchKey", TranslationManager.TranslateString("NoSuchKey"));
            TranslationManager.Instance.CurrentLanguage = new CultureInfo("de");
            Assert.Equal("Clips", TranslationManager.TranslateString("NavigationClips"));
        }

        [Fact]
        public void QuotedFieldsKeepCommasQuotesAndLineBreaks()
        {
            var table = Table("\uFEFFA,\"one, two\"\r\n\r\nB,\"say \"\"hi\"\"\nnext\"\r\nC,plain");
            string text;

            Assert.True(table.TryGetString("A", out text));
            Assert.Equal("one, two", text);
            Assert.True(table.TryGetString("B", out text));
            Assert.Equal("say \"hi\"\nnext", text);
            Assert.True(table.TryGetString("C", out text));
            Assert.Equal("plain", text);
        }

        [Fact]
        public void ShippedTablesHoldEveryKeyTheProgramAsksFor()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "ICanAnimate2.sln")))
                root = root.Parent;
            var source = Path.Combine(root.FullName, "ICanAnimate2");
            var keys = Directory.GetFiles(source, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "TranslateString\\(\"(\\w+)\"\\)|\"(EditorTab\\w+)\"").Cast<Match>())
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)
                .Distinct().ToList();
            Assert.True(keys.Count > 40);

            foreach (var lang in new[] { "en", "ru", "zh" })
            {
                CsvTranslationTable table;
                using (var stream = File.OpenRead(Path.Combine(source, "Localization", "ICanAnimate2_" + lang + ".csv")))
                    table = new CsvTranslationTable(stream);
                foreach (var key in keys)
                {
                    string text;
                    Assert.True(table.TryGetString(key, out text), lang + " lacks " + key);
                    Assert.False(string.IsNullOrWhiteSpace(text), lang + " " + key);
                }
                foreach (var key in new[] { "NotInTrialBody", "RegistrationInTrial", "SaveErrorAttempts" })
                {
                    string text;
                    table.TryGetString(key, out text);
                    Assert.Contains("{0}", text);
                }
            }
        }
    }
}
