/*
 * Tests drive the plugin from start to end through the ExampleRun helpers. Game builds a game
 * folder, optionally seeded with (file name, content) pairs such as ru.json, ru_override.json or
 * settings text. Run or RunFrom then starts the plugin there, optionally with upgrade names to
 * look up, and returns everything it printed. Each test then asserts on that printed text and, in
 * one case, on the written cfg file, so the log wording and the translated strings are the
 * contract these tests keep.
 */
using System;
using System.IO;
using Xunit;
using static LguRuTranslation.Tests.ExampleRun;

namespace LguRuTranslation.Tests
{
    public class StartAndSettingsTests
    {
        [Fact]
        public void FirstStartWritesTheDefaultsAndAnEditedValueIsUsedNextTime()
        {
            string game = Game();
            // The first run starts with no cfg, so every Bind writes its default, and the Russian
            // description line shows that descriptions reach the file as well.
            string first = Run(game);
            string cfgPath = Path.Combine(game, "BepInEx", "config", "ru.lgu.translation.cfg");
            string cfg = File.ReadAllText(cfgPath);
            Assert.Contains("Translate upgrade names = false", cfg);
            Assert.Contains("Swap terminal font = false", cfg);
            Assert.Contains("Use transpilers = true", cfg);
            Assert.Contains("Patch static constructors = true", cfg);
            Assert.Contains("Заменять строки описаний в коде LGU.", cfg);
            Assert.Contains("УР 1: урон пчёл меньше на 20%", first);

            // Only the value line is edited, so the next start reads false for that key, logs
            // UseTranspilers=false, and leaves the level line in English.
            File.WriteAllText(cfgPath, cfg.Replace("Use transpilers = true", "Use transpilers = false"));
            string second = Run(game);
            Assert.Contains("UseTranspilers=false", second);
            Assert.Contains("LVL 1: 20% less bee damage", second);
        }
    }

    public class DictionaryTests
    {
        [Fact]
        public void ConfigFolderWinsOverPluginFolderWhichWinsOverEmbedded()
        {
            string plugin = CopyOfExample();
            File.WriteAllText(Path.Combine(plugin, "ru.json"), LevelLine("ПАПКА"));

            // The same one-line dictionary in two places tells them apart. The count of 1 shows
            // the chosen file replaces the embedded one instead of merging with it. Without a
            // config copy, the plugin folder copy is used.
            string fromConfig = RunFrom(plugin, Game(("ru.json", LevelLine("КОНФИГ"))));
            Assert.Contains("Словарь перевода загружен: 1 записей", fromConfig);
            Assert.Contains("КОНФИГ 1", fromConfig);
            Assert.Contains("ПАПКА 1", RunFrom(plugin, Game()));
        }

        [Fact]
        public void FileHoldingNullFallsBackToEmbedded()
        {
            // A file whose whole JSON is null counts as no file, so the embedded dictionary with
            // its 11 entries is loaded.
            string output = Run(Game(("ru.json", "null")));

            Assert.Contains("Словарь перевода загружен: 11 записей", output);
            Assert.Contains("УР 1: урон пчёл меньше на 20%", output);
        }

        [Fact]
        public void NamesAreTakenOutByDefaultAndAnOverrideBringsOneBack()
        {
            // By default the name entries are removed (2 of them), so looking up Пчеловод prints
            // nothing after the colon; the NewLine pins that the line ends there. An override
            // entry for Beekeeper restores that one name.
            string byDefault = Run(Game(), "Пчеловод");
            Assert.Contains("удалено 2 записей", byDefault);
            Assert.Contains("Пчеловод: " + Environment.NewLine, byDefault);

            string overridden = Run(Game(("ru_override.json", """{"Beekeeper": "Пчеловод"}""")), "Пчеловод");
            Assert.Contains("Пчеловод: Пчёлы наносят меньше урона.", overridden);
        }

        [Fact]
        public void OverrideReplacesATranslation()
        {
            string output = Run(Game(("ru_override.json", LevelLine("ПРАВКА"))));

            Assert.Contains("ru_override.json: применено 1 правок", output);
            Assert.Contains("ПРАВКА 1", output);
        }

        [Fact]
        public void OverrideThatDoesNotParseWarnsAndTheRestGoesOn()
        {
            // A single brace cannot be parsed, so a warning is logged under the LGU-RU source and
            // the embedded translation still applies.
            string output = Run(Game(("ru_override.json", "{")));

            Assert.Contains("[Warning:LGU-RU] ru_override.json не разобран", output);
            Assert.Contains("УР 1: урон пчёл меньше на 20%", output);
        }
    }

    public class LiteralTests
    {
        [Fact]
        public void OnlyMarkedOrLongLiteralsOutsideCompatAndFiltersAreReplaced()
        {
            string output = Run(Game());

            Assert.Contains("УР 1: урон пчёл меньше на 20%", output);
            Assert.Contains("Пчёлы жалят слабее, а их ульи стоят дороже.", output);
            Assert.Contains("Очки ночного видения позволяют вашей команде видеть в темноте.", output);
            Assert.Contains("Заряд очков держится дольше:\nвдвое дольше прежнего.", output);
            // These three English lines must survive, which checks that the replacement skips
            // literals that are neither marked nor long, and skips those in compat and filter
            // code.
            Assert.Contains("Not enough credits.", output);
            Assert.Contains("Upgrades are listed in the store of the terminal.", output);
            Assert.Contains("Upgrades are saved together with the ship.", output);
        }

        [Fact]
        public void StaticConstructorsAreLeftAloneWhenTheSettingIsOff()
        {
            // With that setting off, the text set in a static constructor stays English, while the
            // level line still shows that other replacement goes on.
            string output = Run(Game(Settings("Patch static constructors = false")));

            Assert.Contains("Circuit bees sting less and their hives sell for more.", output);
            Assert.Contains("УР 1: урон пчёл меньше на 20%", output);
        }
    }

    public class InfoTextTests
    {
        [Fact]
        public void RussianKeyReachesItsEnglishTextWhichComesBackTranslated()
        {
            // Three lookups cover the cases: a Russian key resolved to its English upgrade, an
            // English name, and an unknown name that yields an empty text.
            string output = Run(Game(Settings("Translate upgrade names = true")), "Пчеловод", "Night Vision", "Nobody");

            // The absence of the false flag shows the edited setting was read as on.
            Assert.DoesNotContain("TranslateUpgradeNames=false", output);
            Assert.Contains("Пчеловод: Пчёлы наносят меньше урона.", output);
            Assert.Contains("Night Vision: Позволяет видеть в темноте.", output);
            Assert.Contains("Nobody: " + Environment.NewLine, output);
        }
    }

    public class TerminalFontTests
    {
        [Fact]
        public void FontIsSwappedWithTheSettingOnAndLeftAloneWithItOff()
        {
            // With the setting on, the terminal, tip header and tip body fonts all become
            // LegacyRuntime SDF. With the default off, the terminal keeps its missing font asset.
            string on = Run(Game(Settings("Swap terminal font = true")));
            Assert.Contains("Terminal font: LegacyRuntime SDF", on);
            Assert.Contains("Tip header font: LegacyRuntime SDF", on);
            Assert.Contains("Tip body font: LegacyRuntime SDF", on);

            string off = Run(Game());
            Assert.Contains("SwapTerminalFont=false", off);
            Assert.Contains("Terminal font: no font asset", off);
        }
    }

    public class AddOnMissingTests
    {
        [Fact]
        public void WithoutTheAddOnAnErrorIsLoggedAndNothingIsPatched()
        {
            string plugin = CopyOfExample();
            // Deleting the add-on assembly from the plugin copy must stop the start before any
            // step, so the first step marker must never appear.
            File.Delete(Path.Combine(plugin, "MoreShipUpgrades.dll"));

            string output = RunFrom(plugin, Game());
            Assert.Contains("[Error  :LGU-RU] Сборка MoreShipUpgrades не найдена при старте.", output);
            Assert.DoesNotContain("Шаг 1/3", output);
        }
    }
}
