/*
 * Runs as a background helper that a separate client drives through marker files in the working
 * directory. At startup it fills the shared translator from a language file, loads collection.xml
 * into assets_collection and cRoot, and creates WD.ready. It then polls for WD.go, reads the
 * arguments from WD.cmd and hands them to Process. Process dispatches by the first line to a
 * handler that queries or edits XML files. Most handlers answer through WD.result (or WD.result1
 * and WD.result2) and then create WD.finish, which tells the client the command is complete.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Threading;



namespace WatchDog
{
    public class App
    {
        
        /// <summary>
        /// Maps a GUID text to its localized text. ReadDictionary fills it once at startup, and
        /// translate only reads it.
        /// </summary>
        public static Dictionary<string, string> translator = new Dictionary<string, string>();
        /// <summary>
        /// Holds collection.xml in memory. Main and the create_collection command load it, and
        /// AddAsset edits it and saves it back to disk.
        /// </summary>
        public static XmlDocument assets_collection = new XmlDocument();

        /// <summary>
        /// Each value is wrapped in single quotes because getNodeList pastes it straight into an
        /// XPath comparison as a string literal; for example, g_allSkins yields
        /// //Asset[Template='Skin'].
        /// </summary>
        public static string[] g_allSkins = new string[] {"'Skin'"};
        public static string[] g_allProducts = new string[] {"'Product'"};
        public static string[] g_allFarms = new string[] {"'FarmBuilding'", "'FreeAreaBuilding'", "'HeavyFreeAreaBuilding'", "'FreeAreaRecipeBuilding'", "'FarmBuilding_Arctic'", "'HeavyFreeAreaBuilding_Arctic'", "'FreeAreaBuilding_Arctic'"};
        public static string[] g_allFactories = new string[] { "'FactoryBuilding7'", "'FactoryBuilding7_Arctic'", "'HeavyFactoryBuilding'", "'SlotFactoryBuilding7'", "'SlotFactoryBuilding7_Arctic'", "'FactoryBuilding7_BuildPermit'" };
        public static string[] g_allItems = new string[] { "'GuildhouseItem'", "'HarborOfficeItem'", "'ShipSpecialist'", "'TownhallItem'", "'VehicleItem'", "'CultureItem'", "'QuestItem'", "'ItemSpecialAction'"};
        public static string[] g_allVehicles = new string[] { "'TradeShip'", "'AirShip'", "'TradeShipPermit'", "'WarShip'" };
        public static string[] g_allPublic = new string[] {"'PowerplantBuilding'", "'PublicServiceBuilding'", "'PublicServiceBuildingWithBus'", "'CityInstitutionBuilding'", "'CityInstitutionBuilding_Africa'", "'CultureBuilding'", "'HarborDepot'", "'HarborLandingStage7'", "'HarborLandingStage7_BuildPermit'", "'DocklandStorageModule'", "'HarborWarehouse7'", "'Warehouse'", "'Guildhouse'", "'Heater_Arctic'", "'Market'" };

        public FileSystemWatcher FileWatcher;
        public bool FileWatcher_Updating = false;
        public string[] cmdline;
        /// <summary>
        /// Is the root element of assets_collection, and getNodeList queries it. It must be
        /// reassigned after every Load of assets_collection.
        /// </summary>
        public static XmlNode cRoot;

        /// <summary>
        /// Prints a banner and ends the process with exit code 1. Main calls it only when the sole
        /// argument is -h, so nothing after that call runs.
        /// </summary>
        void LongHelp() {
            Console.WriteLine();
            Console.WriteLine("+----------------------------------------------------------------+");
            Console.WriteLine("| WatchDog is part of the ModTool Collection (c) 2022 Lornetec |");
            Console.WriteLine("+----------------------------------------------------------------+");
            Console.WriteLine();
            Environment.Exit(1);
        }

        /// <summary>
        /// Collects a mod name from each XML file in ..\EditorFiles\_lEffects that lists any of the
        /// given GUIDs under EffectTargetGUIDs. The mod name is the file name up to its first
        /// space, so "123 [Foo].xml" gives "123".
        /// </summary>
        public static string[] FindByTarget(string[] targets) {
            List<string> modnames = new List<string>();
            var directory = new DirectoryInfo("..\\EditorFiles\\_lEffects");
            foreach (var file in directory.GetFiles("*.xml")) {
                string modname = file.Name.Split(' ').First();
                XmlDocument doc = new XmlDocument();
                doc.Load(file.FullName);
                foreach (XmlNode node in doc.DocumentElement.SelectNodes("//EffectTargetGUIDs/Item/GUID"))
                {
                    // The break stops at the first matching GUID, so each file adds its name at
                    // most once.
                    if (targets.Contains(node.InnerText)) {
                        modnames.Add(modname);
                        break;
                    }
                }
            }
            return modnames.ToArray();
        }

        /// <summary>
        /// Builds one XPath that selects every Asset whose element equals any of the values. With
        /// element Template and g_allVehicles, it yields //Asset[Template='TradeShip' or
        /// Template='AirShip' or Template='TradeShipPermit' or Template='WarShip'].
        /// </summary>
        public static XmlNodeList getNodeList(string element, string[] values)
        {
            string xpath = "//Asset[";
            foreach (string v in values)
            {
                xpath += element;
                xpath += "=";
                xpath += v;
                // Puts " or " between terms and none after the last one, so the predicate stays
                // valid XPath.
                if (v != values.Last())
                {
                    xpath += " or ";
                }
            }
            xpath += "]";
            // Echoes the built XPath to the console for tracing.
            Console.WriteLine(xpath);
            return cRoot.SelectNodes(xpath);
        }

        
        /// <summary>
        /// Turns both paths into DirectoryInfo objects and starts the recursive copy. With force
        /// true, CopyTo overwrites existing files; with force false, an existing file throws, and
        /// CopyAll catches that.
        /// </summary>
        public static void Copy( string sourceDirectory, string targetDirectory, bool verbose = false, bool force = false )
        {
            var diSource = new DirectoryInfo(sourceDirectory);
            var diTarget = new DirectoryInfo(targetDirectory);
            CopyAll(diSource, diTarget, verbose, force);
        }

        public static void CopyAll(DirectoryInfo source, DirectoryInfo target, bool verbose = false, bool force = false)
        {
            // CreateDirectory does nothing when the folder already exists, so copying into an
            // existing tree is allowed.
            Directory.CreateDirectory( target.FullName );
            foreach (FileInfo fi in source.GetFiles())
            {
                if (verbose)
                {
                    Console.WriteLine( @"Copying {0}\{1}", target.FullName, fi.Name);
                }
                // Any CopyTo error is swallowed so that the remaining files are still copied, for
                // example a target that exists while force is false.
                try
                {
                    fi.CopyTo(Path.Combine(target.FullName, fi.Name), force);
                } catch
                {
                    if (verbose)
                    {
                        Console.WriteLine(@"{1} already exists.", target.FullName, fi.Name);
                    }
                }
            }
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                // Subdirectories copy with the caller's force and verbose off.
                CopyAll(diSourceSubDir, nextTargetSubDir, false, force);
            }
        }

        /// <summary>
        /// Returns the Values/Standard/GUID text of every asset that getNodeList selects. Assets
        /// without that path are skipped instead of failing.
        /// </summary>
        public static string[] listByValue(string element, string[] values)
        {
            XmlNodeList nodeList = getNodeList(element, values);
            Console.WriteLine(nodeList.Count.ToString() + " items found.");
            List<string> found = new List<string>();
            foreach (XmlNode node in nodeList)
            {
                XmlNode node2 = node.SelectSingleNode("Values/Standard/GUID");
                if (node2 != null)
                {
                    found.Add(node2.InnerText);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Builds collection.xml in the working directory as a single &lt;ModOps&gt; root. For each
        /// file in ..\EditorFiles\_tAll, it takes the first ModOp and appends a deep copy. Each
        /// Load replaces the content of the reused document. ImportNode is needed because the node
        /// belongs to a different document. Any existing collection.xml is overwritten.
        /// </summary>
        public static void CreateCollection()
        {
            XmlDocument collection = new XmlDocument();
            XmlDocument loaded = new XmlDocument();
            string xmlstr = "<ModOps></ModOps>";
            collection.Load(new StringReader(xmlstr));
            var directory = new DirectoryInfo("..\\EditorFiles\\_tAll");
            var files = directory.GetFiles("*.xml").Select(file => file.FullName).ToArray();

            XmlNode root_node = collection.DocumentElement.SelectSingleNode("/ModOps");
            foreach (string file in files)
            {
                loaded.Load(file);
                XmlNode node_import = loaded.DocumentElement.SelectSingleNode("//ModOp");
                XmlNode copy_node = collection.ImportNode(node_import, true);
                root_node.AppendChild(copy_node);
            }
            collection.Save("collection.xml");
        }

        public static void ShowAll( string[] cmd )
        {
            cmd = cmd.Skip(1).ToArray();
            XmlNode root = assets_collection.DocumentElement;
            string xpath = cmd[0];
            List<string> results = new List<string>();
            XmlNodeList nodeList = null;
            try
            {
                // A malformed XPath throws here. The method then writes an empty WD.result and
                // WD.finish, so the caller stops waiting.
                nodeList = root.SelectNodes(xpath);
            } catch {
                Console.WriteLine("Not a valid XPath string: " + xpath);
                File.WriteAllLines("WD.result", results);
                File.Create("WD.finish").Close();
                return;
            }
            Console.WriteLine(xpath);
            Console.WriteLine(nodeList.Count);
            foreach (XmlNode node in nodeList)
            {

                // A linear Contains check on the list removes duplicates while keeping the
                // first-seen order.
                if (!results.Contains(node.InnerText))
                {
                    results.Add(node.InnerText);
                }
            }
            File.WriteAllLines("WD.result", results);
            File.Create("WD.finish").Close();
            Console.WriteLine("Done showing values.");
        }

        /// <summary>
        /// Builds a mod package in the folder named by cmd[1]. Each later argument has the form
        /// "dir*label" and names a folder under ..\new_mods. For each such mod, the data subfolders
        /// other than config are copied, every ModOp from its assets.xml is appended to one
        /// combined assets.xml, and its per-language text ModOps are merged. For example,
        /// "MyMod*1.2" adds the line "MyMod" to package_dir.txt and "MyMod (1.2)" to
        /// package_info.txt.
        /// </summary>
        public static void Compose(string[] cmd)
        {
            cmd = cmd.Skip(1).ToArray();
            // The path starts with a backslash, so it can be appended directly to either the
            // package folder or a mod folder.
            string assets_subpath = @"\data\config\export\main\asset\assets.xml";
            List<string> translation_files = new List<string>();
            translation_files.Add("texts_english.xml");
            translation_files.Add("texts_german.xml");
            translation_files.Add("texts_french.xml");
            translation_files.Add("texts_italian.xml");
            translation_files.Add("texts_chinese.xml");
            translation_files.Add("texts_japanese.xml");
            translation_files.Add("texts_korean.xml");
            translation_files.Add("texts_polish.xml");
            translation_files.Add("texts_russian.xml");
            translation_files.Add("texts_spanish.xml");
            translation_files.Add("texts_taiwanese.xml");

            // The folder is deleted and rebuilt on every run.
            string foldername = cmd[0];
            string[] mods = cmd.Skip(1).ToArray();

            try
            {
                // Delete is recursive. It throws when the folder does not exist yet, which the
                // catch ignores.
                Directory.Delete(foldername, true);
            }
            catch
            {
                Console.WriteLine("Remove failed. No problem.");
            }
            // Both folders are created before any Save, because XmlDocument.Save does not create
            // missing directories.
            Directory.CreateDirectory(foldername + @"\data\config\export\main\asset");
            Directory.CreateDirectory(foldername + @"\data\config\gui");

            XmlDocument docGUI = new XmlDocument();
            XmlDocument docNew = new XmlDocument();
            XmlDocument docTranslations = new XmlDocument();

            //new "übermod"
            docNew.LoadXml("<ModOps></ModOps>");
            XmlNode nodeRoot = docNew.DocumentElement;

            // Each language file is first saved as an empty <ModOps>. This lets the merge loop
            // below always load it, even if no mod supplies that language.
            docTranslations.LoadXml("<ModOps></ModOps>");
            foreach ( string trans_file in translation_files ) {
                docTranslations.Save(foldername + @"\data\config\gui\" + trans_file);
            }

            // The folder was just recreated, so the append writes the tag once.
            File.AppendAllText(foldername + @"\modtool.tag", "[ModTool]" + Environment.NewLine + "MOD package");


            foreach ( string mod in mods )
            {
                string[] ModSplit = mod.Split('*');
                // An entry without exactly one '*' is skipped entirely, yet it is still echoed in
                // WD.result at the end.
                if (ModSplit.Length == 2)
                {
                    string modpath = @"..\new_mods\" + ModSplit[0] + assets_subpath;
                    Console.WriteLine(modpath);
                    //copy assets:
                    var dataFolder = new DirectoryInfo(@"..\new_mods\" + ModSplit[0] + @"\data");

                    var directories = dataFolder.GetDirectories("*");
                    foreach (var directory in directories)
                    {
                        // The config folder is not copied, because its assets.xml and gui texts
                        // are merged into the package's own files below.
                        if (directory.Name != "config" )
                        {
                            Copy(directory.FullName, foldername + @"\data\" + directory.Name, false, false);
                            Console.WriteLine("SubFolder: " + directory.FullName);
                        }
                    }
                    // Lines are appended in argument order, one per included mod.
                    File.AppendAllText(foldername + @"\package_dir.txt", ModSplit[0] + Environment.NewLine);
                    File.AppendAllText(foldername + @"\package_info.txt", ModSplit[0] + " (" + ModSplit[1] + ")" + Environment.NewLine);
                    //data
                    docGUI.Load(modpath);

                    
                    // Takes ModOps at any depth and appends them in mod order, so a later mod's
                    // operations follow an earlier mod's in the combined file.
                    foreach (XmlNode node in docGUI.SelectNodes("//ModOp"))
                    {
                        nodeRoot.AppendChild(docNew.ImportNode(node, true));
                    }
                    //mod translations
                    foreach (string trans_file in translation_files )
                    {
                        // For each language, the accumulated file is reloaded from disk, the mod's
                        // file is loaded, its ModOps are appended and the result is saved. The
                        // empty catch means a mod that lacks a language file leaves that language
                        // unchanged.
                        try
                        {
                            docTranslations.Load(foldername + @"\data\config\gui\" + trans_file);
                            docGUI.Load(@"..\new_mods\" + ModSplit[0] + @"\data\config\gui\" + trans_file);

                            foreach (XmlNode node in docGUI.SelectNodes("//ModOp"))
                            {
                                docTranslations.DocumentElement.AppendChild(docTranslations.ImportNode(node, true));
                            }

                            docTranslations.Save(foldername + @"\data\config\gui\" + trans_file);
                        } catch { }
                    }
                }
            }
                // The combined assets.xml is written once, after all mods are processed.
                docNew.Save(foldername + assets_subpath);
                Console.WriteLine(foldername);
                File.WriteAllLines("WD.result", mods);
                File.Create("WD.finish").Close();
                Console.WriteLine("Done composing.");
        }

        /// <summary>
        /// Merges the first ModOp of the file named in cmd[1] into the collection. Any existing
        /// entry whose Asset has the same GUID is replaced, collection.xml is saved, and WD.finish
        /// is created. No WD.result is written.
        /// </summary>
        public static void AddAsset( string[] cmd ) { 
            cmd = cmd.Skip(1).ToArray();
            XmlDocument file = new XmlDocument();
            Console.WriteLine(cmd[0]);
            file.Load(cmd[0]);
            XmlNode assetnode = file.DocumentElement.SelectSingleNode("//ModOp");
            XmlElement coll = assets_collection.DocumentElement;
            // The ModOp must contain Asset/Values/Standard/GUID; otherwise SelectSingleNode
            // returns null and reading InnerText throws.
            string guid = assetnode.SelectSingleNode("Asset/Values/Standard/GUID").InnerText;
            XmlNode overwrite = coll.SelectSingleNode("//Asset[Values/Standard/GUID='" + guid + "']");
            if (overwrite != null)
            {
                // Removes the parent of the matching Asset, meaning its ModOp wrapper, rather than
                // only the Asset. Only the first match found is removed.
                overwrite.ParentNode.ParentNode.RemoveChild(overwrite.ParentNode);
            }
            // The imported ModOp is appended at the end of the root, so a replaced asset moves to
            // the end of the collection.
            coll.SelectSingleNode("/ModOps").AppendChild(assets_collection.ImportNode(assetnode, true));

            assets_collection.Save("collection.xml");
            File.Create("WD.finish").Close();
        }



        /// <summary>
        /// Filters the assets selected by Process. cmd[1] is an XPath evaluated relative to each
        /// asset, cmd[2] is the comparison value and cmd[3] names the comparison. An asset is
        /// listed once, as "GUID [text].xml", if any non-empty selected node passes. For example,
        /// with "greater than", value 10 and node texts 5 and 12, the 5 fails, the 12 passes, and
        /// the asset is listed.
        /// </summary>
        public static void CreateResult( XmlNodeList nodeList, string[] cmd)
        {
            cmd = cmd.Skip(1).ToArray();
            
            string xpath = cmd[0];
            string val = cmd[1];
            string comp = cmd[2];

            List<string> found = new List<string>();
            bool addThis = false;
            foreach (XmlNode node in nodeList)
            {
                // Every asset in the list must have Values/Standard/GUID, or reading InnerText
                // throws.
                string guid = node.SelectSingleNode("Values/Standard/GUID").InnerText;
                Console.WriteLine(guid);
                XmlNodeList nodeList2;
                try
                {
                    // A malformed XPath answers with an empty WD.result, as in ShowAll.
                    nodeList2 = node.SelectNodes(xpath);
                } catch {
                    Console.WriteLine("Not a valid XPath string: " + xpath);
                    File.WriteAllLines("WD.result", found);
                    File.Create("WD.finish").Close();
                    return;
                }
                // The flag is reset for each asset, so one asset's match does not carry over to
                // the next.
                addThis = false;
                foreach (XmlNode node2 in nodeList2)
                {
                    // Empty nodes are never tested, so they cannot match even the negative
                    // comparisons.
                    if (node2.InnerText.Length == 0) continue;
                    // This catch turns an int.Parse failure into "no match" for that node, for
                    // example text "7.5" or a non-numeric value.
                    try
                    {
                        switch (comp)
                        {
                            // The "is true" and "is false" tests compare against exactly "1" and
                            // "0" and ignore the value argument.
                            case "is true":
                                if (node2.InnerText.Equals("1"))
                                {
                                    addThis = true;
                                }
                                break;

                            case "is false":
                                if (node2.InnerText.Equals("0"))
                                {
                                    addThis = true;
                                }
                                break;

                            // Both sides are lowercased, so the text comparisons ignore case.
                            case "contains":
                                if (node2.InnerText.ToLower().Contains(val.ToLower()))
                                {
                                    addThis = true;
                                }
                                break;

                            // The negative tests are checked node by node: one node that lacks the
                            // value is enough to list the asset.
                            case "does not contain":
                                if (!node2.InnerText.ToLower().Contains(val.ToLower()))
                                {
                                    addThis = true;
                                }
                                break;

                            case "is equal to":
                                if (val.ToLower().Equals(node2.InnerText.ToLower()))
                                {
                                    addThis = true;
                                }
                                break;
                            case "is not equal to":
                                if (!val.ToLower().Equals(node2.InnerText.ToLower()))
                                {
                                    addThis = true;
                                }
                                break;

                            // The numeric comparisons parse both sides as int, and the comparisons
                            // are strict.
                            case "greater than":
                                if (int.Parse(node2.InnerText) > int.Parse(val))
                                {
                                    addThis = true;
                                }
                                break;

                            case "lesser than":
                                if (int.Parse(node2.InnerText) < int.Parse(val))
                                {
                                    addThis = true;
                                }
                                break;

                            // An unrecognized comparison name matches nothing, so WD.result ends
                            // up empty.
                            default:

                                break;
                        }
                    } 
                    catch { }
                    if (addThis)
                    {
                        string desc = translate(guid);
                        // The literal "name" fills the brackets when the dictionary has no text
                        // for the GUID.
                        if (desc.Length == 0) { desc = "name"; }
                        found.Add(guid + " [" + desc + "].xml");
                        // The first matching node lists the asset; it is listed once.
                        break;
                    }              
                }
                
            }

            File.WriteAllLines("WD.result", found);
            File.Create("WD.finish").Close();
        }

        /// <summary>
        /// Returns at once. The create_icon_lib command therefore writes neither WD.result nor
        /// WD.finish.
        /// </summary>
        public static void CreateIconLib()
        {
            return;
        }

        /// <summary>
        /// Returns at once and ignores the factor, so the field_factor command writes neither
        /// WD.result nor WD.finish.
        /// </summary>
        public static void SetFieldSize(float factor)
        {
            return;
        }

        /// <summary>
        /// After the command word, cmd holds a source file, a target file and an XPath. The node
        /// it selects is copied into the target, replacing a node at the same path.
        /// </summary>
        public static void AddModToPck(string[] cmd)
        {
            cmd = cmd.Skip(1).ToArray();
            string inmod = cmd[0];
            string outmod = cmd[1];
            string xpath = cmd[2];
            XmlDocument mainmod = new XmlDocument();
            XmlDocument mod = new XmlDocument();
            // If the source cannot be loaded, WD.result gets ERR1.
            try
            {
                mainmod.Load(inmod);
            }
            catch
            {
                Console.WriteLine("Could not open " + inmod);
                File.WriteAllText("WD.result", "ERR1");
                File.Create("WD.finish").Close();
                return;
            }
            // A target that is missing or unparsable starts out as an empty <ModOps>, and the Save
            // below creates the file.
            try
            {
                mod.Load(outmod);
                Console.WriteLine("Opening " + outmod);
            }
            catch
            {
                Console.WriteLine("Creating " + outmod);
                mod.LoadXml("<ModOps></ModOps>");
            }
 
            XmlNode nodeRoot = mod.DocumentElement;
            XmlNode import = mainmod.SelectSingleNode(xpath);
            // If the XPath selects nothing in the source, WD.result gets ERR2 and the target is
            // left untouched.
            if (import == null)
            {
                File.WriteAllText("WD.result", "ERR2");
                File.Create("WD.finish").Close();
                return;
            }
            XmlNode delete = mod.SelectSingleNode(xpath);
            if (delete != null)
            {
                // RemoveChild requires the matched node to be a direct child of the root, so the
                // XPath is expected to select a top-level element.
                nodeRoot.RemoveChild(delete);
            }

            // The copied node goes to the end of the root, so a replaced node changes position.
            nodeRoot.AppendChild(mod.ImportNode(import, true));
            mod.Save(outmod);
            Console.WriteLine("Done");
            File.WriteAllText("WD.result", "OK");
            File.Create("WD.finish").Close();
        }        

        /// <summary>
        /// cmd[0] is the command word, and the remaining lines are its arguments. The "*" command
        /// and the commands starting with ";" pick one or more asset template groups and pass the
        /// selected assets to CreateResult.
        /// </summary>
        public static void Process( string[] cmd )
        {
            switch (cmd[0]) {
                case "ReplaceSplines":
                    // AnnoMods must be set before the spline routines run, because both build the
                    // map file path from it.
                    AnnoMods = cmd[1];
                    replaceSplines();
                    return;

                case "ReadSplines":
                    AnnoMods = cmd[1];
                    readSplines(cmd[2]);
                    return;


                case "AddModToPck":
                    AddModToPck(cmd);
                    return;

                case "field_factor":
                    SetFieldSize(float.Parse(cmd[1]));
                    return;

                case "create_icon_lib":
                    CreateIconLib();
                    return;

                case "compose":
                    Compose(cmd);
                    return;

                case "show_all":
                    ShowAll(cmd);
                    return;
                
                case "add_asset":
                    AddAsset(cmd);
                    return;

                case "create_collection":
                    CreateCollection();
                    // The collection is reloaded so that later queries see the rebuilt data. Load
                    // replaces the document element, so cRoot must be taken again.
                    assets_collection.Load("collection.xml");
                    cRoot = assets_collection.DocumentElement;
                    // CreateCollection writes nothing to WD.finish itself, so the signal is given
                    // here, after the rebuilt collection is loaded.
                    File.Create("WD.finish").Close();
                    return;
                
                case "*" :
                    // Concatenates every template group, so the XPath matches assets of all listed
                    // types.
                    CreateResult(getNodeList("Template", g_allProducts.Concat(g_allFarms).Concat(g_allFactories).Concat(g_allItems).Concat(g_allVehicles).Concat(g_allPublic).Concat(g_allSkins).ToArray()), cmd);
                    return;

                case ";Product":
                    CreateResult(getNodeList("Template", g_allProducts), cmd);
                    return;

                case ";Farm":
                    CreateResult(getNodeList("Template", g_allFarms), cmd);
                    return;

                case ";Factory":
                    CreateResult(getNodeList("Template", g_allFactories), cmd);
                    return;

                case ";Item":
                    CreateResult(getNodeList("Template", g_allItems), cmd);
                    return;

                case ";Vehicle":
                    CreateResult(getNodeList("Template", g_allVehicles), cmd);
                    return;

                case ";Public":
                    CreateResult(getNodeList("Template", g_allPublic), cmd);
                    return;

                case ";Skin":
                    CreateResult(getNodeList("Template", g_allSkins), cmd);
                    return;

                case "find_items_by_target":
                    Console.WriteLine("Find items by target");
                    // The arguments are target GUIDs. extra_targets holds those GUIDs plus the mod
                    // names found by FindByTarget.
                    cmd = cmd.Skip(1).ToArray();
                    string[] modnames = FindByTarget(cmd);
                    List<string> extra_targets = new List<string>();
                    foreach (string target in cmd)
                    {
                        extra_targets.Add(target);
                    }
                    foreach (string target in modnames)
                    {
                        extra_targets.Add(target);
                    }
                    XmlNodeList nodeList = getNodeList("Template", g_allItems);
                    List<string> found = new List<string>();
                    List<string> targeting = new List<string>();
                    foreach (XmlNode node in nodeList)
                    {
                        string guid = node.SelectSingleNode("Values/Standard/GUID").InnerText;
                        // Only the first effect target that hits decides the list, so each item
                        // lands in at most one file. An item with targets [X, G], where X is a
                        // found mod name and G a given GUID, goes to WD.result1 because X comes
                        // first.
                        foreach (XmlNode target in node.SelectNodes("Values/ItemEffect/EffectTargets/Item/GUID"))
                        {
                            if (cmd.Contains(target.InnerText))
                            {
                                targeting.Add(guid + " [" + translate(guid) + "].xml");
                                break;
                            }
                            else if (extra_targets.Contains(target.InnerText))
                            {
                                // Unlike CreateResult, a missing translation leaves the brackets
                                // empty here, as "GUID [].xml".
                                found.Add(guid + " [" + translate(guid) + "].xml");
                                break;
                            }
                        }
                    }
                    File.WriteAllLines("WD.result1", found);
                    File.WriteAllLines("WD.result2", targeting);
                    File.Create("WD.finish").Close();
                    Console.WriteLine("done");
                    return;

                default:
                    // An unknown command writes no WD.finish.
                    Console.WriteLine("unknown command: " + cmd[0]);
                    return;

            }
        }

        /// <summary>
        /// Root folder that contains the "[Map] 000" mod. Only the two spline commands set it.
        /// </summary>
        static string AnnoMods = "";

        /// <summary>
        /// Selects nodes with the XPath in strX from the world map file and writes each node's x
        /// and z child text as a line "x|z" to a fresh splines.txt. Every selected node must have
        /// both children.
        /// </summary>
        static void readSplines(string strX)
        {
            XmlDocument mapFile = new XmlDocument();
            mapFile.Load(AnnoMods + @"\[Map] 000\data\graphics\ui\3d_objects\world_map\world_map_01.xml");
            XmlNodeList nodeList_i = mapFile.DocumentElement.SelectNodes(strX);
            // File.Delete does not throw when the file is absent, so a first run works too.
            File.Delete("splines.txt");
            foreach (XmlNode node_i in nodeList_i)
            {
                XmlNode spleX = node_i.SelectSingleNode("x");
                XmlNode spleZ = node_i.SelectSingleNode("z");

                File.AppendAllText("splines.txt", spleX.InnerText + "|" + spleZ.InnerText + Environment.NewLine);
            }
            Console.WriteLine("Done");
            File.WriteAllText("WD.result", "OK");
            File.Create("WD.finish").Close();
        }

        /// <summary>
        /// Reads splines.txt, whose first line is "from;to;flag" and whose other lines are "x;y;z".
        /// It replaces the ControlPoints and ApproximationPoints of the spline named "from_to" with
        /// those points in file order. With flag 1, the spline "to_from" receives the same points
        /// reversed; for example, "A;B;1" with points p1, p2 and p3 gives A_B the order p1, p2, p3
        /// and B_A the order p3, p2, p1.
        /// </summary>
        static void replaceSplines()
        {
            XmlDocument mapFile = new XmlDocument();
            XmlDocument pointTemplate = new XmlDocument();

            string[] lines = File.ReadAllLines("splines.txt");
            string[] header = lines[0].Split(';');
            string fromGuid = header[0];
            string toGuid = header[1];
            string swapFlag = header[2];

            mapFile.Load(AnnoMods + @"\[Map] 000\data\graphics\ui\3d_objects\world_map\world_map_01.xml");
            XmlNode mapRoot = mapFile.DocumentElement;

            // Each new point is a clone of this template with its InnerXml replaced, then imported
            // into the map document.
            pointTemplate.LoadXml("<i><x></x><y></y><z></z></i>");
            XmlNode pointRoot = pointTemplate.DocumentElement;

            XmlNodeList oldPoints;
            XmlNode pointsNode;
            XmlNode newPoint;

            oldPoints = mapRoot.SelectNodes("//SplineData/v[Name='" + fromGuid + "_" + toGuid + "']/ControlPoints/i");
            foreach (XmlNode oldPoint in oldPoints)
            {
                oldPoint.ParentNode.RemoveChild(oldPoint);
            }
            // The container is selected after the old points are removed. New points are appended
            // to it, so each list holds only the file's points.
            pointsNode = mapRoot.SelectSingleNode("//SplineData/v[Name='" + fromGuid + "_" + toGuid + "']/ControlPoints");
            // The loop starts at 1 to skip the header line.
            for (int i = 1; i < lines.Length; i++)
            {
                string[] coords = lines[i].Split(';');
                string x = coords[0];
                string y = coords[1];
                string z = coords[2];
                newPoint = pointRoot.Clone();
                // The coordinate strings are inserted as raw XML text, so they must not contain
                // markup characters.
                newPoint.InnerXml = "<x>" + x + "</x><y>" + y + "</y><z>" + z + "</z>";
                pointsNode.AppendChild(mapFile.ImportNode(newPoint, true));
            }
            oldPoints = mapRoot.SelectNodes("//SplineData/v[Name='" + fromGuid + "_" + toGuid + "']/ApproximationPoints/i");
            foreach (XmlNode oldPoint in oldPoints)
            {
                oldPoint.ParentNode.RemoveChild(oldPoint);
            }
            pointsNode = mapRoot.SelectSingleNode("//SplineData/v[Name='" + fromGuid + "_" + toGuid + "']/ApproximationPoints");
            for (int i = 1; i < lines.Length; i++)
            {
                string[] coords = lines[i].Split(';');
                string x = coords[0];
                string y = coords[1];
                string z = coords[2];
                newPoint = pointRoot.Clone();
                newPoint.InnerXml = "<x>" + x + "</x><y>" + y + "</y><z>" + z + "</z>";
                pointsNode.AppendChild(mapFile.ImportNode(newPoint, true));
            }
            if (swapFlag == "1")
            {
                oldPoints = mapRoot.SelectNodes("//SplineData/v[Name='" + toGuid + "_" + fromGuid + "']/ControlPoints/i");
                foreach (XmlNode oldPoint in oldPoints)
                {
                    oldPoint.ParentNode.RemoveChild(oldPoint);
                }
                pointsNode = mapRoot.SelectSingleNode("//SplineData/v[Name='" + toGuid + "_" + fromGuid + "']/ControlPoints");
                // Walking down to 1 reverses the point order while still skipping the header.
                for (int i = lines.Length - 1; i >= 1; i--)
                {
                    string[] coords = lines[i].Split(';');
                    string x = coords[0];
                    string y = coords[1];
                    string z = coords[2];
                    newPoint = pointRoot.Clone();
                    newPoint.InnerXml = "<x>" + x + "</x><y>" + y + "</y><z>" + z + "</z>";
                    pointsNode.AppendChild(mapFile.ImportNode(newPoint, true));
                }
                oldPoints = mapRoot.SelectNodes("//SplineData/v[Name='" + toGuid + "_" + fromGuid + "']/ApproximationPoints/i");
                foreach (XmlNode oldPoint in oldPoints)
                {
                    oldPoint.ParentNode.RemoveChild(oldPoint);
                }
                pointsNode = mapRoot.SelectSingleNode("//SplineData/v[Name='" + toGuid + "_" + fromGuid + "']/ApproximationPoints");
                for (int i = lines.Length - 1; i >= 1; i--)
                {
                    string[] coords = lines[i].Split(';');
                    string x = coords[0];
                    string y = coords[1];
                    string z = coords[2];
                    newPoint = pointRoot.Clone();
                    newPoint.InnerXml = "<x>" + x + "</x><y>" + y + "</y><z>" + z + "</z>";
                    pointsNode.AppendChild(mapFile.ImportNode(newPoint, true));
                }
            }
            // The map is saved back to the same path it was loaded from.
            mapFile.Save(AnnoMods + @"\[Map] 000\data\graphics\ui\3d_objects\world_map\world_map_01.xml");
            Console.WriteLine("Done");
            File.WriteAllText("WD.result", "OK");
            File.Create("WD.finish").Close();
        }

        /// <summary>
        /// Expects the language name as args[0]. After the startup work, it checks every 500 ms for
        /// WD.exit, which ends the process, or WD.go, which runs one command. Commands run
        /// synchronously, so the next check waits until the handler returns.
        /// </summary>
        public static void Main(string[] args)
        {
           App me = new App();

            if (args.Length == 1 && args[0].Equals("-h"))
            {
                me.LongHelp();
            }
            me.cmdline = args; 


            if (args.Length == 0)
            {
                Console.WriteLine("Syntax: watchdog <LANGUAGE>");
                Environment.Exit(1);
            }
            // With "english", for example, the dictionary is read from
            // ..\source_xml\texts_english.xml.
            ReadDictionary( args[0] );

            // An existing collection.xml is used as it is; only the create_collection command
            // rebuilds it.
            if (!System.IO.File.Exists("collection.xml"))
            {
                CreateCollection();
            }
            assets_collection.Load("collection.xml");
            cRoot = assets_collection.DocumentElement;

            File.Create("WD.ready").Close();
            while(true)
            {
                // WD.exit is checked first, so it wins when both markers exist in the same cycle.
                if (File.Exists("WD.exit"))
                {
                    File.Delete("WD.exit");
                    Console.WriteLine("...exiting...");
                    Environment.Exit(1);
                }
                else if (File.Exists("WD.go"))
                {
                    // WD.go and WD.cmd are deleted before Process runs, so a command runs only
                    // once. A client must write WD.cmd before creating WD.go.
                    File.Delete("WD.go");
                    // Each line of WD.cmd is one argument, and the first line is the command word.
                    string[] commands = File.ReadAllLines("WD.cmd");
                    File.Delete("WD.cmd");
                    Process(commands); 
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Loads the language's text file and adds a GUID-to-Text entry for each Texts/Text node.
        /// Dictionary.Add throws on a GUID that appears twice. The return value is always 1, and
        /// Main ignores it.
        /// </summary>
        static int ReadDictionary(string language)
        {
            Console.Write("reading language file...");
            XmlDocument xmlSrc = new XmlDocument();
            xmlSrc.Load(@"..\source_xml\texts_" + language + ".xml");



            foreach (XmlNode node in xmlSrc.DocumentElement.SelectNodes("//Texts/Text"))
            {
                translator.Add(node.SelectSingleNode("GUID").InnerText, node.SelectSingleNode("Text").InnerText);
            }

            Console.WriteLine("done.");

            return 1;
        }

        /// <summary>
        /// Returns an empty string for an unknown GUID and leaves the choice of placeholder to the
        /// caller.
        /// </summary>
        static string translate(string guid)
        {
            if (translator.ContainsKey(guid))
            {
                return translator[guid];
            }
            else
            {
                return "";
            }

        }


    }
}
