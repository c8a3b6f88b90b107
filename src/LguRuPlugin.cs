/*
 * Translates the MoreShipUpgrades mod's text into Russian at run time, using JSON dictionaries
 * that are loaded once in Awake. Awake builds three shared static maps from config-folder files,
 * plugin-folder files or embedded resources: raw, whitespace-normalized, and translation-to-key.
 * It then finds the target assembly and calls StartTranslation. That adds a prefix/postfix pair on
 * GetInfoFromJSON, font-swapping postfixes on the game's terminal and HUD if enabled, and, if
 * enabled, a transpiler on each method whose IL scan finds string literals and nothing marked
 * hazardous. The transpiler and the info postfix both go through TryTranslateString, so the maps
 * must be filled before any patch is applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Configuration;
using HarmonyLib;
using Newtonsoft.Json;
using UnityEngine;

namespace LguRuTranslation
{
    /// <summary>
    /// BepInEx loads the class through this attribute, and the same GUID is reused as the Harmony
    /// instance id in StartTranslation.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class LguRuPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "ru.lgu.translation";
        public const string PluginName = "LGU Russian Translation";
        public const string PluginVersion = "1.1.2";

        /// <summary>
        /// Null until Awake assigns it, which is why every logging call goes through the
        /// null-conditional operator.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// Raw map keyed by exact English text. After Awake it holds the loaded dictionary, minus
        /// upgrade names when those stay English, plus overrides.
        /// </summary>
        internal static Dictionary<string, string> Dict = new Dictionary<string, string>();
        /// <summary>
        /// Holds the same entries with keys converted to LF line endings and trimmed, and all
        /// lookups use this map. When two raw keys normalize alike, the first one enumerated wins,
        /// while overrides always overwrite.
        /// </summary>
        internal static Dictionary<string, string> NormalizedDict = new Dictionary<string, string>();
        /// <summary>
        /// Maps a Russian translation back to its English info key, so a caller passing translated
        /// text as a key to GetInfoFromJSON still reaches the English entry. Only the first key
        /// seen for each translation is kept.
        /// </summary>
        internal static Dictionary<string, string> KeyReverse = new Dictionary<string, string>();

        /// <summary>
        /// When false, every name listed in names.json is removed from Dict before normalization,
        /// so those names keep their English text.
        /// </summary>
        public static ConfigEntry<bool> TranslateUpgradeNames;
        public static ConfigEntry<bool> SwapTerminalFont;
        /// <summary>
        /// Gates the whole literal-replacement pass in ApplyTranspilersSync.
        /// </summary>
        public static ConfigEntry<bool> UseTranspilers;
        /// <summary>
        /// When false, static constructors are skipped by the transpiler pass even if they contain
        /// text.
        /// </summary>
        public static ConfigEntry<bool> PatchStaticConstructors;

        private void Awake()
        {
            Log = BepInEx.Logging.Logger.CreateLogSource("LGU-RU");

            TranslateUpgradeNames = Config.Bind("General", "Translate upgrade names", false,
                "Переводить ли названия улучшений (ломает логику LGU, не включать).");
            SwapTerminalFont = Config.Bind("General", "Swap terminal font", false,
                "Подменять ли шрифт терминала.");
            UseTranspilers = Config.Bind("General", "Use transpilers", true,
                "Заменять строки описаний в коде LGU.");
            PatchStaticConstructors = Config.Bind("General", "Patch static constructors", true,
                "Патчить статические конструкторы LGU (.cctor).");

            // Any exception below is logged once and leaves the plugin with whatever maps were
            // already built and no patches.
            try
            {
                string configDir = Paths.ConfigPath;
                string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // A file in the config folder takes precedence over one beside the plugin DLL.
                // Null means neither exists.
                string PickFile(string fileName)
                {
                    string inConfig = Path.Combine(configDir, fileName);
                    if (File.Exists(inConfig)) return inConfig;
                    string inPlugin = Path.Combine(pluginDir, fileName);
                    if (File.Exists(inPlugin)) return inPlugin;
                    return null;
                }

                // The embedded ru.json is used when no file exists or when the file deserializes
                // to null (for example, the JSON literal null). Malformed JSON throws, and the
                // outer catch then ends Awake.
                string dictPath = PickFile("ru.json");
                Dict = dictPath != null
                    ? (JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(dictPath)) ?? LoadEmbeddedDict("ru.json"))
                    : LoadEmbeddedDict("ru.json");

                var upgradeNames = new List<string>();
                string namesPath = PickFile("names.json");
                if (namesPath != null)
                    upgradeNames = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(namesPath)) ?? new List<string>();
                else
                {
                    // A missing embedded resource makes ReadResource throw. Swallowing it leaves
                    // the list empty, so no names are removed.
                    try { upgradeNames = LoadEmbeddedList("names.json"); } catch { }
                }

                var infoKeys = new List<string>();
                string infoKeysPath = PickFile("infokeys.json");
                if (infoKeysPath != null)
                    infoKeys = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(infoKeysPath)) ?? new List<string>();
                else
                {
                    // Same fallback for info keys. An empty list leaves KeyReverse empty, and
                    // InfoKeyPrefix then changes nothing.
                    try { infoKeys = LoadEmbeddedList("infokeys.json"); } catch { }
                }

                Log?.LogInfo($"Словарь перевода загружен: {Dict.Count} записей");

                // Removal happens before NormalizedDict is built, so removed names never reach the
                // lookup table. Overrides are applied afterwards and can still add such names
                // back.
                if (!TranslateUpgradeNames.Value)
                {
                    int removed = 0;
                    foreach (var name in upgradeNames)
                        if (Dict.Remove(name)) removed++;
                    Log?.LogInfo($"TranslateUpgradeNames=false — названия улучшений на английском (удалено {removed} записей)");
                }

                foreach (var kv in Dict)
                {
                    // Example: a key "Level\r\nup " becomes "Level\nup", the same form
                    // TryTranslateString produces from game text.
                    string normalized = kv.Key.Replace("\r\n", "\n").Trim();
                    if (!NormalizedDict.ContainsKey(normalized))
                        NormalizedDict[normalized] = kv.Value;
                }

                // Overrides are applied last and overwrite both maps, so they beat ru.json entries
                // with the same raw or normalized key.
                string overridePath = PickFile("ru_override.json");
                if (overridePath != null)
                {
                    // A bad override file only logs a warning, and the base dictionary stays in
                    // effect.
                    try
                    {
                        var overrides = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(overridePath));
                        if (overrides != null)
                        {
                            foreach (var kv in overrides)
                            {
                                Dict[kv.Key] = kv.Value;
                                if (kv.Key != null) NormalizedDict[kv.Key.Replace("\r\n", "\n").Trim()] = kv.Value;
                            }
                            Log?.LogInfo($"ru_override.json: применено {overrides.Count} правок");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log?.LogWarning($"ru_override.json не разобран: {ex.Message}");
                    }
                }

                // Built after overrides, so reverse lookups see the final translations. If English
                // key "X" is translated as "Y", the result is KeyReverse["Y"] = "X".
                foreach (var key in infoKeys)
                {
                    if (Dict.TryGetValue(key, out var translation))
                    {
                        if (!KeyReverse.ContainsKey(translation))
                            KeyReverse[translation] = key;
                    }
                }

                // Lookup happens only here in Awake. If the assembly is not loaded yet, the error
                // is logged and no patches are applied; there is no later retry.
                Assembly lguAsm = FindLguAssembly();
                if (lguAsm != null)
                {
                    Log?.LogInfo($"Сборка MoreShipUpgrades найдена: {lguAsm.FullName}");
                    StartTranslation(lguAsm);
                }
                else
                {
                    Log?.LogError("Сборка MoreShipUpgrades не найдена при старте.");
                }
            }
            catch (Exception ex)
            {
                Log?.LogError($"Ошибка инициализации: {ex}");
            }
        }

        /// <summary>
        /// Tries a known LGU type first, then any loaded assembly whose simple name is
        /// MoreShipUpgrades. Returns null if neither matches.
        /// </summary>
        private static Assembly FindLguAssembly()
        {
            Type known = AccessTools.TypeByName("MoreShipUpgrades.Misc.AssetBundleHandler");
            if (known != null) return known.Assembly;
            return AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a != null && a.GetName().Name == "MoreShipUpgrades");
        }

        /// <summary>
        /// One Harmony instance applies all three stages. The info patch is always attempted, and
        /// the other two depend on config.
        /// </summary>
        private void StartTranslation(Assembly lguAsm)
        {
            Harmony harmony = new Harmony(PluginGUID);

            Log?.LogInfo("Шаг 1/3: патч GetInfoFromJSON...");
            PatchInfoStrings(harmony, lguAsm);

            if (SwapTerminalFont.Value)
            {
                Log?.LogInfo("Шаг 2/3: подмена шрифта терминала...");
                PatchFonts(harmony);
            }
            else
                Log?.LogInfo("Шаг 2/3: SwapTerminalFont=false — шрифт не меняем");

            if (UseTranspilers.Value)
            {
                Log?.LogInfo("Шаг 3/3: транспайлер строк — применяю синхронно...");
                ApplyTranspilersSync(harmony, lguAsm);
                Log?.LogInfo("Перевод LGU на русский готов. Приятной игры!");
            }
            else
            {
                Log?.LogWarning("UseTranspilers=false — перевод только через InfoStrings и шрифт");
            }
        }

        /// <summary>
        /// Takes the first manifest resource whose name ends with the given file name, ignoring
        /// case, so a namespace-prefixed name such as "X.ru.json" also matches. Throws
        /// FileNotFoundException when no name matches or the stream can't be opened.
        /// </summary>
        private static string ReadResource(string name)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string full = asm.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith(name, StringComparison.OrdinalIgnoreCase));
            if (full == null) throw new FileNotFoundException("Встроенный ресурс не найден: " + name);
            using (Stream stream = asm.GetManifestResourceStream(full))
            {
                if (stream == null) throw new FileNotFoundException("Не удалось открыть поток ресурса: " + name);
                using (StreamReader reader = new StreamReader(stream)) return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Null JSON yields an empty map rather than null; other errors propagate to the caller.
        /// </summary>
        private static Dictionary<string, string> LoadEmbeddedDict(string name)
            => JsonConvert.DeserializeObject<Dictionary<string, string>>(ReadResource(name)) ?? new Dictionary<string, string>();

        private static List<string> LoadEmbeddedList(string name)
            => JsonConvert.DeserializeObject<List<string>>(ReadResource(name)) ?? new List<string>();

        /// <summary>
        /// Opcode lookup tables. OneByte is indexed by a single opcode byte, and TwoByte by the
        /// byte that follows the 0xFE prefix. Slots with no opcode keep default(OpCode), whose Size
        /// is 0.
        /// </summary>
        private static readonly OpCode[] OneByte = new OpCode[256];
        private static readonly OpCode[] TwoByte = new OpCode[256];

        /// <summary>
        /// Fills both tables from every public static field of OpCodes, storing each opcode by its
        /// low byte. For example, Ceq (0xFE01) is stored at TwoByte[0x01].
        /// </summary>
        static LguRuPlugin()
        {
            foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetValue(null) is OpCode opcode && opcode.Size > 0)
                {
                    int low = opcode.Value & 0xFF;
                    if (opcode.Size == 2) TwoByte[low] = opcode;
                    else OneByte[low] = opcode;
                }
            }
        }

        /// <summary>
        /// Walks the raw IL bytes to decide, before patching, whether a method should be
        /// transpiled. Returns true only when the whole body decodes and contains at least one
        /// ldstr. The hazardous flag marks constructs that make the caller skip the method.
        /// </summary>
        private static bool ScanMethod(MethodBase m, out bool hasTranslatable, out bool hazardous)
        {
            hasTranslatable = false;
            hazardous = false;
            byte[] il;
            try
            {
                // Methods without a body are rejected here, as are reflection failures caught
                // below.
                MethodBody body = m.GetMethodBody();
                if (body == null) return false;
                il = body.GetILAsByteArray();
                if (il == null) return false;
                // Methods with filter exception blocks are marked hazardous.
                foreach (var clause in body.ExceptionHandlingClauses)
                    if ((clause.Flags & ExceptionHandlingClauseOptions.Filter) != 0) hazardous = true;
            }
            catch { return false; }

            int pos = 0;
            while (pos < il.Length)
            {
                OpCode op;
                int b = il[pos];
                if (b == 0xFE)
                {
                    // A 0xFE prefix as the very last byte ends the scan without flagging anything.
                    if (pos + 1 >= il.Length) break;
                    op = TwoByte[il[pos + 1]];
                    pos += 2;
                }
                else
                {
                    op = OneByte[b];
                    pos++;
                }
                // An opcode missing from the tables means the rest of the stream can't be decoded,
                // so the method is rejected as hazardous.
                if (op.Size == 0) { hazardous = true; return false; }

                // localloc, jmp and the tail. prefix mark the method hazardous, but scanning
                // continues so the opcode positions stay in step.
                if (op == OpCodes.Localloc || op == OpCodes.Jmp || op == OpCodes.Tailcall) hazardous = true;
                if (op == OpCodes.Ldstr) hasTranslatable = true;

                int operandLen;
                // Operand sizes follow the IL encoding. ldc.i4.s takes 1 byte, ldloc (InlineVar)
                // takes 2, and ldc.i8 and ldc.r8 take 8. Every remaining operand type takes 4
                // bytes, including ldstr's string token, long branch offsets and ldc.r4.
                switch (op.OperandType)
                {
                    case OperandType.InlineNone: operandLen = 0; break;
                    case OperandType.ShortInlineBrTarget:
                    case OperandType.ShortInlineI:
                    case OperandType.ShortInlineVar: operandLen = 1; break;
                    case OperandType.InlineVar: operandLen = 2; break;
                    case OperandType.InlineI8:
                    case OperandType.InlineR: operandLen = 8; break;
                    // A switch operand is a 4-byte count followed by that many 4-byte targets.
                    // With 3 targets the operand spans 4 + 3*4 = 16 bytes.
                    case OperandType.InlineSwitch:
                        if (pos + 4 > il.Length) { hazardous = true; return false; }
                        operandLen = 4 + 4 * BitConverter.ToInt32(il, pos);
                        break;
                    default: operandLen = 4; break;
                }
                // Rejects negative lengths, integer overflow from a huge switch count, and
                // operands that run past the end of the array.
                if (operandLen < 0 || pos + operandLen < 0 || pos + operandLen > il.Length) { hazardous = true; return false; }
                pos += operandLen;
            }
            return hasTranslatable;
        }

        /// <summary>
        /// Shared transpiler reference used for every patched method.
        /// </summary>
        private static HarmonyMethod TranspilerHook = new HarmonyMethod(typeof(LguRuPlugin), nameof(StringTranspiler));
        /// <summary>
        /// Patches in one synchronous pass over all types, so every eligible literal is replaced
        /// before Awake returns.
        /// </summary>
        private void ApplyTranspilersSync(Harmony harmony, Assembly asm)
        {
            Type[] types;
            // When some types fail to load, the ones that did load are still processed.
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            catch { types = new Type[0]; }

            int patchedMethods = 0;

            foreach (Type type in types)
            {
                try
                {
                    if (type == null || type.IsInterface || type.IsGenericTypeDefinition) continue;
                    // Any type whose full name contains "Compat" is skipped entirely.
                    if (type.FullName != null && type.FullName.Contains("Compat")) continue;

                    MethodInfo[] methods;
                    ConstructorInfo[] ctors;
                    try
                    {
                        methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                        ctors = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
                    }
                    catch { continue; }

                    // DeclaredOnly visits each method once, on the type that defines it.
                    // Constructors are included, so literals in field initializers and constructor
                    // bodies are covered.
                    foreach (MethodBase m in methods.Cast<MethodBase>().Concat(ctors))
                    {
                        try
                        {
                            if (m == null || m.IsAbstract || m.ContainsGenericParameters) continue;
                            // .cctor is the static constructor, and PatchStaticConstructors
                            // decides whether it is patched.
                            if (m.IsSpecialName && m.Name == ".cctor" && !PatchStaticConstructors.Value) continue;

                            bool hasText, hazardous;
                            // Together, these three checks patch a method only when its IL decodes
                            // fully, contains ldstr, and has nothing hazardous.
                            if (!ScanMethod(m, out hasText, out hazardous)) continue;
                            if (hasText && hazardous) continue;
                            if (!hasText) continue;
                            // A failure here skips only this method, so the count reflects
                            // successful patches only.
                            harmony.Patch(m, transpiler: TranspilerHook);
                            patchedMethods++;
                        }
                        catch { }
                    }
                }
                catch { }
            }

            Log?.LogInfo($"Транспайлер завершён: литералы заменены в {patchedMethods} методах.");
        }

        /// <summary>
        /// Harmony calls this once per patched method. Only ldstr operands are rewritten, so
        /// control flow and instruction count stay unchanged.
        /// </summary>
        private static IEnumerable<CodeInstruction> StringTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instr in instructions)
            {
                if (instr.opcode == OpCodes.Ldstr && instr.operand is string s)
                {
                    // Only literals that look like display text are looked up: those containing
                    // "LVL", a {0} or {1} slot, or more than 30 characters. A short literal such
                    // as "Reset" is left alone even if Dict has it.
                    bool isText = s.Contains("LVL") || s.Contains("{0}") || s.Contains("{1}") || s.Length > 30;
                    if (isText && TryTranslateString(s, out string translated))
                    {
                        instr.operand = translated;
                    }
                }
                yield return instr;
            }
        }

        /// <summary>
        /// Two-step lookup in NormalizedDict. On a miss, translated keeps the original string and
        /// false is returned.
        /// </summary>
        private static bool TryTranslateString(string original, out string translated)
        {
            translated = original;
            // Game text is normalized the same way as the keys, so CRLF versus LF and surrounding
            // whitespace don't block a match.
            string normalized = original.Replace("\r\n", "\n").Trim();

            if (NormalizedDict.TryGetValue(normalized, out string exact))
            {
                translated = exact;
                return true;
            }

            // Second chance for templated entries. "Gives your crew more time" is looked up as
            // "Gives {0} more time", and the stored translation, still containing {0}, is returned
            // unchanged.
            string withPlaceholder = normalized.Replace("your crew", "{0}");
            if (NormalizedDict.TryGetValue(withPlaceholder, out string templateTranslation))
            {
                translated = templateTranslation;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A failure is logged and does not stop the other stages.
        /// </summary>
        private static void PatchInfoStrings(Harmony harmony, Assembly asm)
        {
            try
            {
                Type t = asm.GetType("MoreShipUpgrades.Misc.AssetBundleHandler");
                MethodInfo m = AccessTools.Method(t, "GetInfoFromJSON");
                if (m == null) { Log?.LogWarning("AssetBundleHandler.GetInfoFromJSON не найден"); return; }
                harmony.Patch(m,
                    prefix: new HarmonyMethod(typeof(LguRuPlugin), nameof(InfoKeyPrefix)),
                    postfix: new HarmonyMethod(typeof(LguRuPlugin), nameof(InfoValuePostfix)));
                Log?.LogInfo("GetInfoFromJSON: перевод описаний info включён");
            }
            catch (Exception ex)
            {
                Log?.LogError($"PatchInfoStrings: {ex}");
            }
        }

        /// <summary>
        /// Runs before GetInfoFromJSON and turns a Russian key back into its English info key so
        /// the lookup matches. Any other key passes through unchanged.
        /// </summary>
        private static void InfoKeyPrefix(ref string key)
        {
            if (key != null && KeyReverse.TryGetValue(key, out string eng)) key = eng;
        }

        /// <summary>
        /// Translates the returned info text. Null or empty results, and strings with no dictionary
        /// entry, are left as they are.
        /// </summary>
        private static void InfoValuePostfix(ref string __result)
        {
            if (string.IsNullOrEmpty(__result)) return;
            if (TryTranslateString(__result, out string translated))
            {
                __result = translated;
            }
        }

        /// <summary>
        /// Cached font asset, typed as object because TextMeshPro types are reached only through
        /// reflection.
        /// </summary>
        private static object _fontAsset;
        /// <summary>
        /// Set once creation fails, so later calls return null at once instead of retrying.
        /// </summary>
        private static bool _fontFailed;

        /// <summary>
        /// Lazily builds one TextMeshPro font asset from a Unity font and returns the same instance
        /// on later calls. Returns null if the TMP type can't be resolved, CreateFontAsset(Font) is
        /// missing, or no source font is obtained.
        /// </summary>
        private static object CreateCyrillicFontAsset()
        {
            if (_fontAsset != null || _fontFailed) return _fontAsset;
            try
            {
                Type tmpFontAssetType = Type.GetType("TMPro.TMP_FontAsset, Unity.TextMeshPro");
                if (tmpFontAssetType == null) { _fontFailed = true; return null; }

                MethodInfo createFontAsset = tmpFontAssetType.GetMethod("CreateFontAsset",
                    new Type[] { typeof(UnityEngine.Font) });
                if (createFontAsset == null) { _fontFailed = true; return null; }

                // Source fonts are tried in order: built-in LegacyRuntime.ttf, built-in Arial.ttf,
                // then OS Arial at size 16. Each attempt's exception is swallowed so the next one
                // runs.
                UnityEngine.Font src = null;
                try { src = Resources.GetBuiltinResource<UnityEngine.Font>("LegacyRuntime.ttf"); } catch { }
                if (src == null)
                {
                    try { src = Resources.GetBuiltinResource<UnityEngine.Font>("Arial.ttf"); } catch { }
                }
                if (src == null)
                {
                    try { src = UnityEngine.Font.CreateDynamicFontFromOSFont("Arial", 16); } catch { }
                }

                if (src != null)
                {
                    object asset = createFontAsset.Invoke(null, new object[] { src });
                    if (asset != null)
                    {
                        Log?.LogInfo("Шрифт терминала: TMP-ассет создан из встроенного шрифта");
                        _fontAsset = asset;
                        return _fontAsset;
                    }
                }

                Log?.LogWarning("Не удалось создать шрифт с кириллицей — терминал останется на стандартном шрифте");
            }
            catch (Exception ex)
            {
                Log?.LogWarning("CreateCyrillicFontAsset: " + ex.Message);
            }
            _fontFailed = true;
            return null;
        }

        /// <summary>
        /// Sets the cached font on every TMP_Text under the given GameObject, inactive children
        /// included because true is passed. GetComponentsInChildren&lt;T&gt;(bool) is found and
        /// closed over TMP_Text by reflection.
        /// </summary>
        private static void SwapFontOnChildren(object gameObject)
        {
            object fontAsset = CreateCyrillicFontAsset();
            if (fontAsset == null) return;
            try
            {
                Type tmpTextType = Type.GetType("TMPro.TMP_Text, Unity.TextMeshPro");
                if (tmpTextType == null) return;

                Type goType = gameObject.GetType();
                MethodInfo genericMethod = goType.GetMethods()
                    .FirstOrDefault(mi => mi.Name == "GetComponentsInChildren" && mi.IsGenericMethodDefinition
                                         && mi.GetParameters().Length == 1
                                         && mi.GetParameters()[0].ParameterType == typeof(bool));
                if (genericMethod == null) return;

                MethodInfo closed = genericMethod.MakeGenericMethod(tmpTextType);
                Array components = closed.Invoke(gameObject, new object[] { true }) as Array;
                if (components == null) return;

                var fontProp = tmpTextType.GetProperty("font");
                foreach (object c in components)
                {
                    // Per-component failures are ignored, so one failing component doesn't stop
                    // the rest.
                    try { fontProp.SetValue(c, fontAsset); } catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds postfixes to whichever of Terminal.Start and Terminal.Awake exist, and to
        /// HUDManager.DisplayTip. The patched count only selects the log message.
        /// </summary>
        private static void PatchFonts(Harmony harmony)
        {
            int patched = 0;
            try
            {
                Type terminalType = AccessTools.TypeByName("Terminal");
                if (terminalType != null)
                {
                    foreach (string name in new[] { "Start", "Awake" })
                    {
                        MethodInfo mi = AccessTools.Method(terminalType, name);
                        if (mi == null || mi.IsAbstract) continue;
                        harmony.Patch(mi,
                            postfix: new HarmonyMethod(typeof(LguRuPlugin), nameof(ApplyTerminalFont)));
                        patched++;
                    }
                }

                Type hudType = AccessTools.TypeByName("HUDManager");
                MethodInfo displayTip = AccessTools.Method(hudType, "DisplayTip");
                if (displayTip != null)
                {
                    harmony.Patch(displayTip,
                        postfix: new HarmonyMethod(typeof(LguRuPlugin), nameof(ApplyHudFont)));
                    patched++;
                }

                Log?.LogInfo(patched > 0
                    ? "Шрифт: подмена включена (Terminal + HUD-уведомления)"
                    : "Шрифт: методы Terminal/HUDManager не найдены — подмена выключена");
            }
            catch (Exception ex)
            {
                Log?.LogWarning("PatchFonts: " + ex.Message);
            }
        }

        /// <summary>
        /// Harmony passes the Terminal component. Its gameObject property is read by reflection,
        /// and every text under that object gets the font.
        /// </summary>
        private static void ApplyTerminalFont(object __instance)
        {
            try
            {
                var goProp = __instance.GetType().GetProperty("gameObject");
                object go = goProp.GetValue(__instance);
                SwapFontOnChildren(go);
            }
            catch { }
        }

        /// <summary>
        /// Unlike the terminal hook, this changes only TMP_Text objects held in the HUD manager's
        /// own instance fields, selected by field type, not its child components.
        /// </summary>
        private static void ApplyHudFont(object __instance)
        {
            object fontAsset = CreateCyrillicFontAsset();
            if (fontAsset == null) return;
            try
            {
                Type tmpTextType = Type.GetType("TMPro.TMP_Text, Unity.TextMeshPro");
                if (tmpTextType == null) return;
                var fontProp = tmpTextType.GetProperty("font");
                foreach (FieldInfo fi in __instance.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (!tmpTextType.IsAssignableFrom(fi.FieldType)) continue;
                    object textComponent = fi.GetValue(__instance);
                    if (textComponent == null) continue;
                    try { fontProp.SetValue(textComponent, fontAsset); } catch { }
                }
            }
            catch { }
        }
    }
}
