/*
 * Checks the Chinese translation of the plug-in's config descriptions and of UI Text labels, for
 * labels made both before and after a language switch. Labels are rewritten through a patch on
 * Text.text. It also checks how the Auto setting picks a language from the game locale.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace M16A4.Tests
{
    public class LanguageTests
    {
        /// <summary>
        /// Touching Host.Plugin starts the plug-in and its patches before any label is created.
        /// </summary>
        public LanguageTests() => Assert.NotNull(Host.Plugin);

        static Text Label(string text)
        {
            var label = new GameObject("Label").AddComponent<Text>();
            label.text = text;
            return label;
        }

        [Fact]
        public void Chinese_rewrites_descriptions_and_labels_and_English_puts_them_back()
        {
            Text label = Label("Burst");
            Host.With(Plugin.Language, Plugin.UiLanguage.Chinese, () =>
            {
                Assert.Equal("三连发", label.text);
                Assert.StartsWith("每次扣动扳机打出三发", Plugin.Burst.Description.Description);
                Assert.Equal("三连发", Label("Burst").text);
            });
            Assert.Equal("Burst", label.text);
            Assert.StartsWith("Fire three rounds", Plugin.Burst.Description.Description);
        }

        [Theory]
        [InlineData("zh-TW", true)]
        [InlineData("en", false)]
        public void Auto_follows_the_game_locale(string code, bool chinese)
        {
            var id = LocalizationManager.instance.ActiveLocale.LocaleReference.Identifier;
            try
            {
                id.Code = code;
                // Passing through English makes the Auto assignment a real change, because a
                // BepInEx entry raises no change for an equal value, so the locale is read again.
                Plugin.Language.Value = Plugin.UiLanguage.English;
                Plugin.Language.Value = Plugin.UiLanguage.Auto;
                Assert.Equal(chinese, Plugin.Chinese);
                Assert.Equal(chinese, Plugin.DebugLog.Description.Description.StartsWith("在插件目录"));
            }
            finally
            {
                id.Code = "en";
                Plugin.Language.Value = Plugin.UiLanguage.English;
                Plugin.Language.Value = Plugin.UiLanguage.Auto;
            }
        }

        [Fact]
        public void A_text_that_is_not_in_the_table_is_left_as_written()
        {
            Host.With(Plugin.Language, Plugin.UiLanguage.Chinese, () => Assert.Equal("Volume", Label("Volume").text));
        }
    }
}
