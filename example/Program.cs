// The host's part, run in the game folder (the current folder): loads the add-on when it is
// installed, starts the plugin as BepInEx does, then prints what the add-on shows and, for each
// argument (an upgrade name as a player types it), what GetInfoFromJSON returns; last it opens the
// game's terminal, shows a HUD tip and prints the font asset of their texts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LguRuTranslation;
using TMPro;
using UnityEngine;

// The game's own assembly is loaded before any plugin starts.
_ = typeof(Terminal).Assembly;
string addOnPath = Path.Combine(AppContext.BaseDirectory, "MoreShipUpgrades.dll");
Assembly addOn = File.Exists(addOnPath) ? Assembly.LoadFrom(addOnPath) : null;

new GameObject().AddComponent<LguRuPlugin>();
if (addOn == null) return;

foreach (string text in (IEnumerable<string>)addOn.GetType("MoreShipUpgrades.Managers.UpgradeShop").GetMethod("ShownTexts").Invoke(null, null))
    Console.WriteLine(text);
MethodInfo getInfo = addOn.GetType("MoreShipUpgrades.Misc.AssetBundleHandler").GetMethod("GetInfoFromJSON");
foreach (string name in args)
    Console.WriteLine($"{name}: {getInfo.Invoke(null, new object[] { name })}");

Terminal terminal = new GameObject().AddComponent<Terminal>();
HUDManager hud = new GameObject().AddComponent<HUDManager>();
hud.DisplayTip("Tip", "Upgrades are sold in the terminal.");
foreach ((string place, TMP_Text text) in new[] { ("Terminal", (TMP_Text)terminal.screenText), ("Tip header", hud.tipsPanelHeader), ("Tip body", hud.tipsPanelBody) })
    Console.WriteLine($"{place} font: {text.font?.name ?? "no font asset"}");
