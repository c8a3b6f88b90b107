// Stand-in for the upgrades add-on (assembly MoreShipUpgrades) that the plugin translates: two
// upgrades with English texts of its own, an info table, a compatibility type and a method with an
// exception filter, so each of the plugin's rules has a literal to act on.
using System;
using System.Collections.Generic;
using System.IO;
using MoreShipUpgrades.Compat;
using MoreShipUpgrades.UpgradeComponents;

namespace MoreShipUpgrades.Misc
{
    public static class AssetBundleHandler
    {
        private static readonly Dictionary<string, string> Infos = new Dictionary<string, string>
        {
            { Beekeeper.UpgradeName, "Bees do less damage." },
            { NightVision.UpgradeName, "Lets you see in the dark." },
        };

        /// <summary>The info text of an upgrade; an unknown key gives an empty string.</summary>
        public static string GetInfoFromJSON(string key)
        {
            return key != null && Infos.TryGetValue(key, out string info) ? info : "";
        }
    }
}

namespace MoreShipUpgrades.UpgradeComponents
{
    public class Beekeeper
    {
        public const string UpgradeName = "Beekeeper";

        // Set in the static constructor.
        public static readonly string Overview = "Circuit bees sting less and their hives sell for more.";

        public static string LevelLine(int level, int percent)
        {
            return string.Format("LVL {0}: {1}% less bee damage", level, percent);
        }
    }

    public class NightVision
    {
        public const string UpgradeName = "Night Vision";

        public static string Description()
        {
            return "Night vision goggles let your crew see in the dark.";
        }

        public static string BatteryNote()
        {
            return "  Goggles battery lasts longer:\r\ntwice as long as before. ";
        }

        public static string NoCredits()
        {
            return "Not enough credits.";
        }
    }
}

namespace MoreShipUpgrades.Compat
{
    public static class TerminalCompat
    {
        public static string Notice()
        {
            return "Upgrades are listed in the store of the terminal.";
        }
    }
}

namespace MoreShipUpgrades.Managers
{
    public static class UpgradeShop
    {
        public static string SaveNote()
        {
            try
            {
                return "Upgrades are saved together with the ship.";
            }
            catch (Exception ex) when (ex is IOException)
            {
                return ex.Message;
            }
        }

        /// <summary>The texts that the add-on shows, in order.</summary>
        public static List<string> ShownTexts()
        {
            return new List<string>
            {
                Beekeeper.UpgradeName, Beekeeper.LevelLine(1, 20), Beekeeper.Overview,
                NightVision.UpgradeName, NightVision.Description(), NightVision.BatteryNote(), NightVision.NoCredits(),
                TerminalCompat.Notice(), SaveNote(),
            };
        }
    }
}
