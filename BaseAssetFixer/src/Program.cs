/*
 * Splits a large asset XML file into one ModOps file per asset and can complete and tidy those
 * files. The inputs are assets.xml, properties.xml, templates.xml and an optional texts file, read
 * from a folder or extracted from the game's RDA archives. Main runs the stages in order: read
 * texts and property names, extract assets, fill fixlist templates with template properties and
 * default values, optionally merge assets that derive from a base asset, then format every output
 * file. The stages share static state (source folder, output folder, flags, the GUID-to-text map
 * and the property-name list), so Main must set it before any helper runs. Progress goes to
 * fixer.txt, which is deleted at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using ModTool;

namespace BaseAssetFixer
{
    /// <summary>
    /// Main creates one instance only for help output, the directory check and RDA extraction;
    /// every other member is static and works on the shared static fields.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Collector used in -m mode. Main loads it with an empty ModOps root, formatXML appends
        /// each output file's ModOp to it, and Main saves it as collection.xml at the end. Without
        /// -m it is never loaded.
        /// </summary>
        public static XmlDocument assets = new XmlDocument();

        /// <summary>
        /// The four flags are set in Main from the exact arguments -c, -f, -m and -t.
        /// </summary>
        public static bool modtool_comments = false;
        public static bool modtool_fix = false;
        public static bool modtool_modtool = false;
        public static bool modtool_templates = false;

        /// <summary>
        /// Maps a GUID string to its text from the texts file. ReadDictionary fills it with
        /// Dictionary.Add, which throws on a repeated GUID, so a texts file with duplicate GUIDs
        /// stops the run.
        /// </summary>
        public static Dictionary<string, string> translator = new Dictionary<string, string>();
        /// <summary>
        /// Used as a plain prefix before file names such as "assets.xml", so it must end in a
        /// separator (".\" or "&lt;root&gt;\").
        /// </summary>
        static string src_folder = "";
        /// <summary>
        /// Lines of the used-templates file. When set, it replaces templates_used before bulk
        /// extraction.
        /// </summary>
        public static string[] modtool_templates_list = null;
        /// <summary>
        /// Templates whose assets Main rebuilds from the template and default values. The match is
        /// an exact string comparison against the asset's Template text.
        /// </summary>
        public static string[] fixlist = {
            "Guildhouse",
            "SlotFactoryBuilding7",
            "WarShip",
            "TradeShip",
            "CultureBuilding",
            "FactoryBuilding7",
            "StreetBuilding",
            "HarborWarehouse7",
            "Warehouse",
            "HarborLandingStage7",
            "OilPumpBuilding",
            "HarborOffice"
            , "FarmBuilding",
            "QuestItem",
            "PublicServiceBuilding",
            "PowerplantBuilding",
            "HarborWarehouseStrategic",
            "HarborDepot",
            "FreeAreaBuilding",
            "HeavyFreeAreaBuilding",
            "Product"
            , "HeavyFactoryBuilding",
            "PublicServiceBuildingWithBus",
            "Market",
            "CityInstitutionBuilding",
            "Shipyard",
            "HarborBuildingAttacker",
            "RepairCrane",
            "CultureBuildingColony"
            , "BuildPermitBuilding",
            "BuildPermitModules",
            "ItemSpecialAction",
            "GuildhouseItem",
            "TownhallItem",
            "CultureItem",
            "ShipSpecialist",
            "DivingBellShip"
            , "VehicleItem",
            "HarborOfficeItem",
            "FactoryBuilding7_Arctic",
            "FreeAreaBuilding_Arctic",
            "FarmBuilding_Arctic",
            "Monument_with_Shipyard",
            "AirShip"
            , "HeavyFreeAreaBuilding_Arctic",
            "Heater_Arctic",
            "SlotFactoryBuilding7_Arctic",
            "TradeShipPermit",
            "ResearchCenter",
            "BuffFactoryModule"
            , "CityInstitutionBuilding_Africa",
            "WorkAreaRiverBuilding",
            "ItemSet",
            "FactoryBuilding7_BuildPermit",
            "HarborLandingStage7_BuildPermit"
            , "DocklandModuleRepair",
            "DocklandModule",
            "HarborOrnament",
            "Restaurant",
            "TowerRestaurant",
            "Multifactory",
            "FreeAreaRecipeBuilding",
            "FreeAreaBuilding_BuildPermit",
            "FarmBuilding_BuildPermit"
            , "Hacienda",
            "VisitorPier",
            "VisitorPierColony"};

        /// <summary>
        /// Default extraction selection. It is written to the used-templates file when that file is
        /// missing. In extract_assets it is matched by substring, so "Slot" also selects
        /// "SlotFactoryBuilding7".
        /// </summary>
        public static string[] templates_used = {
            "Skin",
            "Slot",
            "Street",
            "Projectile",
            "WorkAreaSlot",
            "HarborWarehouseSlot7",
            "FeatureUnlock",
            "River",
            "Guildhouse",
            "SlotFactoryBuilding7",
            "WorkArea",
            "WarShip",
            "TradeShip",
            "ExplodingProjectile",
            "CultureBuilding",
            "FactoryBuilding7",
            "StreetBuilding"
            , "HarborWarehouse7",
            "Warehouse",
            "QuestLighthouse",
            "HarborLandingStage7",
            "OilPumpBuilding",
            "HarborOffice",
            "AssetPool",
            "FarmBuilding",
            "Farmfield",
            "QuestItem",
            "Tree",
            "PublicServiceBuilding",
            "PowerplantBuilding",
            "HarborWarehouseStrategic",
            "HarborDepot",
            "FreeAreaBuilding",
            "HeavyFreeAreaBuilding",
            "Product",
            "HeavyFactoryBuilding"
            , "ResidenceBuilding",
            "PublicServiceBuildingWithBus",
            "Market",
            "Monument",
            "CityInstitutionBuilding",
            "Shipyard",
            "HarborBuildingAttacker"
            , "RepairCrane",
            "Fertility",
            "ResidenceBuilding7_Colony",
            "OrnamentalBuilding",
            "OrnamentalModule",
            "WorkforceConnector",
            "CultureBuildingColony",
            "BuildPermitBuilding",
            "BuildPermitModules",
            "ItemSpecialAction",
            "GuildhouseItem",
            "TownhallItem",
            "VehicleBuff",
            "GuildhouseBuff",
            "TownhallBuff",
            "CultureItem",
            "ShipSpecialist",
            "DivingBellShip",
            "ResidenceBuilding7_Arctic",
            "RewardItemPool"
            , "VehicleItem",
            "HarborOfficeItem",
            "PopulationLevel7",
            "FactoryBuilding7_Arctic",
            "FreeAreaBuilding_Arctic",
            "FarmBuilding_Arctic",
            "Monument_with_Shipyard"
            , "ProductionChain",
            "ConstructionCategory",
            "RewardPool",
            "AirShip",
            "ResidenceBuilding7_BuildPermit"
            , "IrrigationPropagationSource",
            "HeavyFreeAreaBuilding_Arctic",
            "Heater_Arctic",
            "SlotFactoryBuilding7_Arctic",
            "Portrait",
            "WorkAreaRiverSlot",
            "TradeShipPermit",
            "ResearchCenter",
            "BuffFactoryModule",
            "ProgressLevel",
            "CityInstitutionBuilding_Africa"
            , "ProductStorageList",
            "WorkAreaRiverBuilding",
            "ProgressBalancing",
            "ItemSet",
            "HarbourOfficeBuff",
            "FactoryBuilding7_BuildPermit",
            "Godlike",
            "ItemEffectTargetPool",
            "HarborLandingStage7_BuildPermit"
            , "TradeContractFeature",
            "DocklandModuleRepair",
            "DocklandModule",
            "HarborOrnament",
            "Recipe",
            "Restaurant",
            "TowerRestaurant",
            "Multifactory",
            "FreeAreaRecipeBuilding",
            "Target",
            "FreeAreaBuilding_BuildPermit",
            "FarmBuilding_BuildPermit",
            "Hacienda",
            "AdditionalModule",
            "RecipeFarm",
            "BuffFactoryCulture",
            "IrrigationPropagationSourceNoSlot",
            "Palace",
            "PalaceModule",
            "ConstructionMenu",
            "WorkforceMenu",
            "CultureBuff",
            "PalaceMinistry",
            "ResidenceBuilding-Unique",
            "ProductList",
            "Busstop",
            "ResidenceBuilding7_Hotel",
            "DocklandPierModule",
            "DocklandItemModule",
            "DocklandStorageModule",
            "DocklandMain",
            "Profile_3rdParty_ItemCrafter"
            ,"VisitorPier"
            ,"VisitorPierColony"
            ,"Trigger"
            ,"FeatureUnlock"};

        private static void parseCMD(string[] args)
        {
            foreach (string i in args)
            {

            }
        }

        /// <summary>
        /// Prints usage and exits with code 1, so Main never goes on with fewer than three
        /// arguments.
        /// </summary>
        private void ShortHelp()
        {
            Console.WriteLine("");
            Console.WriteLine("----------------------------------");
            Console.WriteLine("AssetSplit 1.0, 2022 by Sam Sample");
            Console.WriteLine("----------------------------------");
            Console.WriteLine("Syntax:");
            Console.WriteLine("AssetSplit <source> <out> <lang> [-c] [-f] [-t] [-u:file] [-g:GUID]");
            Console.WriteLine("");
            Console.WriteLine("AssetSplit -h for help");
            Console.WriteLine("");

            Environment.Exit(1);
        }

        /// <summary>
        /// Prints the full help and exits with code 1. Main reaches it only when the single
        /// argument is exactly "-h".
        /// </summary>
        private void LongHelp()
        {
            Console.WriteLine("");
            Console.WriteLine("+-------------------------------------------------------------------------+");
            Console.WriteLine("|     AssetSplit is part of the ModTool Collection (c) 2022 Sam Sample    |");
            Console.WriteLine("+-------------------------------------------------------------------------+");
            Console.WriteLine("");
            Console.WriteLine("Syntax:");
            Console.WriteLine("AssetSplit <source> <out> <lang> [-c] [-f] [-t] [-y] [-u:file] [-g:GUID]");
            Console.WriteLine("");
            Console.WriteLine("<source>    path to Anno 1800 game (mandatory)");
            Console.WriteLine("<out>       output folder (mandatory)");
            Console.WriteLine("<lang>      language to use (mandatory)");
            Console.WriteLine("[-c]        create commented GUIDs");
            Console.WriteLine("[-f]        write complete assets (fix BaseAssetGUID assets)");
            Console.WriteLine("[-t]        create template folders");
            Console.WriteLine("[-y]        overwrite out folder");
            Console.WriteLine("[-u]        used_templates.txt is a list of templates to extract");
            Console.WriteLine("[-g]        extract one specific asset");
            Console.WriteLine("");
            Console.WriteLine("Languages can be: english, french, german, italian, polish, spanish");
            Console.WriteLine("");
            Console.WriteLine("Examples:");
            Console.WriteLine("AssetSplit \"d:\\Games\\Anno 1800\" outdir italian -c -f -t");
            Console.WriteLine("");
            Console.WriteLine("This extracts and fixes assets with Italian filenames to outdir.");
            Console.WriteLine("Parameter -c inserts comments for GUID in Italian.");
            Console.WriteLine("Parameter -f ensures that all assets are complete.");
            Console.WriteLine("Parameter -t sorts all assets into subfolders.");
            Console.WriteLine("");
            Console.WriteLine("AssetSplit \"d:\\Games\\Anno 1800\" outdir english");
            Console.WriteLine("This extracts a standard selection of assets to 'out' folder.");
            Console.WriteLine("");

            Environment.Exit(1);
        }

        public FileSystemWatcher FileWatcher;
        public bool FileWatcher_Updating = false;
        public List<ModTool.RDAFile> FileWatcher_ToUpdate = new List<ModTool.RDAFile>();
        /// <summary>
        /// Set after extraction to the number of top-level files plus BaseAssetGUID files.
        /// </summary>
        public static long tasks = 0;
        public static string modtool_root;
        public static string modtool_out;
        /// <summary>
        /// Either "none" or a texts file name such as "texts_german.xml". Every text step checks
        /// for "none" first.
        /// </summary>
        public static string modtool_language;
        /// <summary>
        /// Newline-separated XPaths of leaf elements, built by findAllNodes. FixFile clears it
        /// before each walk, because findAllNodes only appends.
        /// </summary>
        static string fullpath;
        /// <summary>
        /// Names of properties.xml elements whose text is "0", from ReadProperties. formatXML uses
        /// it to decide which elements get a translated comment.
        /// </summary>
        public static List<string> prop_result;

        /// <summary>
        /// Exit codes: 1 for usage or setup errors, 2 when formatXML cannot load a file, 0 on
        /// success. Helper stages report errors by exiting the process.
        /// </summary>
        static void Main(string[] args)
        {
            Program instance = new Program();

            // "-h" must be the only argument. With one or two arguments of any other kind, the
            // next check shows the short help.
            if (args.Length == 1)
            {
                if (args[0].Equals("-h"))
                {
                    instance.LongHelp();
                }
            }
            if (args.Length < 3)
            {
                instance.ShortHelp();
            }

            // The language argument becomes a file name, e.g. "italian" gives "texts_italian.xml".
            // "none" stays "none", so the later comparisons skip the texts.
            modtool_language = args[2].Equals("none") ? "none" : "texts_" + args[2] + ".xml";

            // Flags are found by exact match anywhere in args, so their order does not matter, and
            // "-c:x" would not set -c.
            modtool_modtool = args.Contains("-m");
            modtool_comments = args.Contains("-c");
            modtool_fix = args.Contains("-f");
            modtool_templates = args.Contains("-t");
            string modtool_extract_guids;
            try
            {
                // First throws when no argument contains "-g:", and the catch turns that into an
                // empty string, which selects bulk extraction. For example, "-g:1234" gives
                // "1234".
                modtool_extract_guids = args.First(param => param.Contains("-g:")).Remove(0, 3);
            }
            catch
            {
                modtool_extract_guids = "";
            }

            string templates_list;
            // In -m mode the template list path is fixed and relative to the working directory,
            // and any -u argument is ignored.
            if (modtool_modtool == true)
            {
                templates_list = "..\\res\\used_templates.txt";
                string templateString = "<ModOps></ModOps>";
                assets.Load(new StringReader(templateString));
            }
            else
            {
                try
                {
                    templates_list = args.First(param => param.Contains("-u:")).Remove(0, 3);
                }
                catch
                {
                    templates_list = "used_templates.txt";
                }
            }

            // A missing list file is created from templates_used. Later runs then read that file,
            // so users can edit the selection.
            if (!File.Exists(templates_list))
            {
                File.WriteAllLines(templates_list, templates_used);
            }
            modtool_templates_list = File.ReadAllLines(templates_list);

            modtool_root = args[0];
            modtool_out = args[1];

            // A non-empty output folder is deleted only with -y. It is not recreated here:
            // extract_assets rebuilds it when it creates the BaseAssetGUID subfolder, because
            // CreateDirectory also creates missing parent folders.
            if (!Directory.Exists(modtool_out))
            {
                try
                {
                    Directory.CreateDirectory(modtool_out);
                }
                catch
                {
                    Console.WriteLine("Output folder is invalid. Exiting...");
                    Environment.Exit(1);
                }
            }
            else
            {
                if (!instance.IsDirectoryEmpty(modtool_out))
                {
                    if (args.Contains("-y"))
                    {
                        Console.WriteLine("Output folder is not empty. Deleting...");
                        Directory.Delete(modtool_out, true);
                    }
                    else
                    {
                        Console.WriteLine("Output folder is not empty. Exiting...");
                        Environment.Exit(1);
                    }
                }
            }

            // RDA contents are extracted into the working directory, which matches the ".\" source
            // prefix set below.
            string moddir = ".";

            Console.WriteLine("AssetSplit 1.0, 2022 by Sam Sample");
            Console.WriteLine("");

            // If the root already holds the three XML files, they are read in place. Otherwise an
            // existing directory is treated as a game install and extracted from its RDA archives
            // into the working directory, which then becomes the source folder. With "none", the
            // texts file is not needed.
            if (!File.Exists($"{modtool_root}\\assets.xml") ||
                !File.Exists($"{modtool_root}\\properties.xml") ||
                (!modtool_language.Equals("none") && !File.Exists($"{modtool_root}\\{modtool_language}")))

            {
                // When the XML files are missing from the root and the root is not a directory
                // either, the root is still used as the source prefix, and the existence checks
                // below then exit.
                if (Directory.Exists(modtool_root))
                {
                    src_folder = @".\";
                    Console.WriteLine("Game folder:   " + modtool_root);
                    Console.WriteLine("Target folder: " + modtool_out);
                    Console.WriteLine("Language file: " + modtool_language);
                    Console.Write($"extracting from RDA file(s)...");
                    // The wanted archive paths are passed as one semicolon-separated filter
                    // string.
                    instance.rdaExtract(modtool_root, $"data/config/export/main/asset/properties.xml;data/config/export/main/asset/templates.xml;data/config/export/main/asset/assets.xml;data/config/gui/texts_", moddir);
                    Console.WriteLine("done.");

                }
                else
                {
                    src_folder = $"{modtool_root}\\";
                    Console.WriteLine("Local assets:  " + modtool_root);
                    Console.WriteLine("Target folder: " + modtool_out);
                    Console.WriteLine("Language file: " + modtool_language);
                }
            }
            else
            {
                src_folder = $"{modtool_root}\\";
                Console.WriteLine("Local assets:  " + modtool_root);
                Console.WriteLine("Target folder: " + modtool_out);
                Console.WriteLine("Language file: " + modtool_language);
            }
            // templates.xml and properties.xml are not checked here; a missing file throws later,
            // when it is loaded.
            if (!File.Exists($"{src_folder}assets.xml"))
            {
                Console.WriteLine($"XML file 'assets.xml' not found.");
                Environment.Exit(1);
            }
            if (!modtool_language.Equals("none"))
            {
                if (!File.Exists($"{src_folder}{modtool_language}"))
                {
                    Console.WriteLine($"XML file '{src_folder}{modtool_language}' not found.");
                    Environment.Exit(1);
                }
            }

            Console.WriteLine("");

            outputFixer("Extracting...", "0", "1");

            if (!modtool_language.Equals("none"))
            {
                // The text map must be filled before extraction, because makeFileName uses it to
                // name the output files.
                ReadDictionary(modtool_language);
            }
            // The property-name list must exist before formatXML, which reads it when -c is given.
            prop_result = ReadProperties();
            XmlDocument xmlSource = new XmlDocument();
            string sourcefile = $"{src_folder}assets.xml";
            xmlSource.Load(sourcefile);

            extract_assets(xmlSource, modtool_extract_guids); //process 1st level

            // Files are listed before merging: top-level assets and, separately, assets that carry
            // a BaseAssetGUID.
            string[] files = FileList(modtool_out, "*.xml");
            string[] basefiles = FileList($"{modtool_out}\\BaseAssetGUID", "*.xml");
            tasks = basefiles.Length + files.Length;

            XmlDocument xmlProperties = new XmlDocument();
            XmlDocument xmlTemplates = new XmlDocument();
            xmlProperties.Load($"{src_folder}properties.xml");
            xmlTemplates.Load($"{src_folder}templates.xml");
            XmlNode template_rootNode = xmlTemplates.DocumentElement;
            XmlNode props_rootNode = xmlProperties.DocumentElement;

            Console.WriteLine($"Merging templates...");
            int filenum = 0;
            // For each top-level file with a fixlist template, a skeleton ModOp gets the
            // template's property groups and the missing default values. FixFile then overlays the
            // extracted values and overwrites the file.
            foreach (string xmlTargetFile in files) //process 2nd level
            {
                // Progress is written every 100 files (0, 100, 200 and so on) so that fixer.txt is
                // not rewritten for each file.
                if (filenum % 100 == 0)
                {
                    outputFixer("Merging...", filenum.ToString(), files.Length.ToString());
                }
                filenum++;
                XmlDocument xmlfixfile = new XmlDocument();
                xmlfixfile.Load(xmlTargetFile);
                string xmlTemplate = xmlfixfile.DocumentElement.SelectSingleNode("//Asset/Template").InnerText;
                string xmlFixFileGUID = xmlfixfile.DocumentElement.SelectSingleNode("//Asset/Values/Standard/GUID").InnerText;

                if (fixlist.Contains(xmlTemplate) == true)
                {
                    XmlDocument xmlBaseFile = new XmlDocument();
                    string baseAssetString = "<ModOps><ModOp GUID='" + xmlFixFileGUID + "' Type='Replace' Path ='/'><Asset><Template>" + xmlTemplate + "</Template><Values></Values></Asset></ModOp></ModOps>";
                    xmlBaseFile.Load(new StringReader(baseAssetString));

                    // merge complete with xml and use xml when done

                    var xBaseFile = xmlBaseFile.ToXDocument();
                    var target_Values = xBaseFile.Descendants("Values").FirstOrDefault();

                    // Selects the Properties element of the template whose Name equals the asset's
                    // Template, and appends its child nodes to the skeleton's Values. For example,
                    // groups such as Standard and Building become children of Values.
                    XElement values_BaseAssetProperties = XElement.Load(template_rootNode.SelectSingleNode("//Template[Name='" + xmlTemplate + "']/Properties").CreateNavigator().ReadSubtree());
                    target_Values.Add(values_BaseAssetProperties.Nodes());

                    // The skeleton is built as an XDocument to append the template nodes, then
                    // turned back into an XmlDocument for the XPath and ImportNode steps below.
                    xmlBaseFile = xBaseFile.ToXmlDocument();
                    // For each property group, default children from properties.xml
                    // //DefaultValues/<group> are added only when the group lacks them. If a group
                    // holds only AssociatedRegions and the defaults have AssociatedRegions and
                    // Cost, only Cost is appended. They are collected in a scratch document first,
                    // then imported into the skeleton.
                    foreach (XmlNode valuechild in xmlBaseFile.DocumentElement.SelectSingleNode("//Asset/Values").ChildNodes)
                    {
                        XmlDocument defaultvalues = new XmlDocument();
                        baseAssetString = "<" + valuechild.Name + "></" + valuechild.Name + ">";
                        defaultvalues.Load(new StringReader(baseAssetString));
                        XmlNode defaultvaluechild = defaultvalues.DocumentElement;
                        XmlNode targetvaluechild = props_rootNode.SelectSingleNode("//DefaultValues/" + valuechild.Name);
                        if (targetvaluechild != null)
                        {
                            foreach (XmlNode target_propchild in targetvaluechild.ChildNodes)
                            {
                                if (valuechild.SelectSingleNode(target_propchild.Name) == null)
                                {
                                    defaultvaluechild.AppendChild(defaultvalues.ImportNode(target_propchild, true));
                                }
                            }
                            foreach (XmlNode newprop in defaultvaluechild.ChildNodes)
                            {
                                valuechild.AppendChild(xmlBaseFile.ImportNode(newprop, true));
                            }
                        }
                    }
                    // The skeleton is the base and the extracted file is the overlay, so extracted
                    // leaf values replace template defaults. The result is saved over the original
                    // file.
                    FixFile(xmlBaseFile, xmlfixfile, xmlTargetFile, "//ModOps/ModOp");
                }
            }
            // Merging with -f: each derived file, except those whose path contains "PaMSy", is
            // paired with the top-level file named "<BaseAssetGUID> [...].xml". The base is
            // completed with the derived values and saved to the top-level folder under the
            // derived file's name.
            if (modtool_fix == true)
            {
                Console.Write($"fixing dependencies...");
                int filenum2 = 0;
                foreach (string fixfile in basefiles)
                {
                    filenum2++;
                    if (fixfile.Contains("PaMSy") == false)
                    {
                        string fixfile_strip = Path.GetFileName(fixfile);
                        string target = modtool_out + "\\" + fixfile_strip;
                        XmlDocument xmlfixfile = new XmlDocument();
                        XmlDocument xmlfixfile2 = new XmlDocument();
                        xmlfixfile.Load(fixfile);

                        XmlNode fixparent = xmlfixfile.DocumentElement.SelectSingleNode("//Asset/BaseAssetGUID");
                        if (fixparent != null)
                        {
                            // The pattern relies on makeFileName's "GUID [name].xml" form. If
                            // several files match, the first one returned is used.
                            string[] basefiles2 = Directory.GetFiles(modtool_out, fixparent.InnerText + " [*.xml");
                            if (basefiles2.Length > 0)
                            {
                                outputFixer(fixfile_strip, filenum2.ToString(), basefiles.Length.ToString());
                                string fixfile_basefile = basefiles2[0];
                                xmlfixfile2.Load(fixfile_basefile);
                                // The base document changes only in memory. Because the derived
                                // GUID leaf overwrites the base GUID, FixFile also sets the ModOp
                                // GUID attribute to the derived asset's GUID.
                                FixFile(xmlfixfile2, xmlfixfile, target, "//ModOps/ModOp");
                            }
                        }
                    }
                }
                Console.WriteLine("done.");
            }

            // The file list is read again because the -f step has added new top-level files.
            files = FileList(modtool_out, "*.xml");
            formatXML(files);

            // In -m mode, the old source XMLs in ..\source_xml are deleted and every *.xml in the
            // working directory, except names containing "patched.xml", is moved there. A failed
            // move, for example to an existing file, is skipped.
            if (modtool_modtool == true)
            {
                File.Delete($"..\\source_xml\\assets.xml");
                File.Delete($"..\\source_xml\\templates.xml");
                File.Delete($"..\\source_xml\\properties.xml");
                foreach (string s in FileList("..\\source_xml", "texts_*.xml"))
                {
                    File.Delete(s);
                }
                foreach (string s in FileList(".", "*.xml"))
                {
                    if (!s.Contains("patched.xml"))
                    {
                        try
                        {
                            string destination = Path.GetFullPath("..") + "\\source_xml\\" + Path.GetFileName(s);
                            File.Move(s, destination);
                        }
                        catch
                        {

                        }
                    }
                }
                assets.Save("collection.xml");
            }
            File.Delete("fixer.txt");
            Environment.Exit(0);
        }


        /// <summary>
        /// Overlays every leaf value of xmlFixFile's Asset onto xmlBaseFile and saves the result to
        /// xmlTarget. Leaf paths come from findAllNodes through the shared fullpath field. Leaves
        /// missing in the base are first created level by level, and then each base leaf is
        /// replaced by a new element carrying the overlay's text. The rootdir parameter is not
        /// read; both ModOps are located by fixed XPath.
        /// </summary>
        private static void FixFile(XmlDocument xmlBaseFile, XmlDocument xmlFixFile, string xmlTarget, string rootdir = "//ModOps/ModOp")
        {
            XmlNode rootBaseFile = xmlBaseFile.DocumentElement;
            XmlNode rootFixFile = xmlFixFile.DocumentElement;
            XmlNode xmlFixFileContent = rootFixFile.SelectSingleNode("//Asset");
            String xmlCurrentNode = "";
            fullpath = "";
            findAllNodes(xmlFixFileContent, xmlCurrentNode);
            // Splitting on the newline characters leaves empty entries, for example between \r and
            // \n, and these are skipped by the length check below.
            string[] workfile = fullpath.Split(Environment.NewLine.ToCharArray());
            XmlNode xmlFixFileModOps = rootFixFile.SelectSingleNode("//ModOps/ModOp");
            XmlNode xmlBaseFileModOps = rootBaseFile.SelectSingleNode("//ModOps/ModOp");

            foreach (string xmlPath in workfile)
            {
                if (xmlPath.Length != 0)
                {
                    // BaseAssetGUID paths are never copied, so the merged result does not keep the
                    // reference to its base.
                    if (xmlPath.Contains("BaseAssetGUID") == false)
                    {
                        XmlNode sourcenode = xmlFixFileModOps.SelectSingleNode(xmlPath);
                        string[] nodelevels;
                        XmlNode previousNode;
                        XmlNode currentNode;
                        string temppath;
                        if (xmlBaseFileModOps.SelectSingleNode(xmlPath) == null)
                        {
                            // Missing path: each level is looked up under the previous one and
                            // created when absent. A predicate is stripped from the name, so
                            // "Item[2]" creates an "Item" element, and that element is then
                            // reached through [last()].
                            nodelevels = xmlPath.Split('/');
                            // path in xml does not exist, so try to add
                            previousNode = xmlBaseFileModOps;
                            currentNode = xmlBaseFileModOps;
                            temppath = "";

                            for (int i = 0; i < nodelevels.Length; i++)
                            {
                                if (nodelevels[i].Length != 0)
                                {
                                    try
                                    {
                                        currentNode = previousNode.SelectSingleNode(nodelevels[i]);
                                    }
                                    catch
                                    {
                                        Console.WriteLine(nodelevels[i] + "  " + xmlTarget);
                                    }
                                    if (currentNode == null)
                                    {
                                        string elementName = nodelevels[i].Split('[')[0];
                                        XmlNode newElement = xmlBaseFile.CreateElement(elementName);
                                        previousNode.AppendChild(newElement);
                                        try
                                        {
                                            currentNode = previousNode.SelectSingleNode(elementName + "[last()]");
                                        }
                                        catch
                                        {
                                            Console.WriteLine(elementName + "[last()]");
                                        }
                                    }
                                    previousNode = currentNode;
                                    temppath = temppath + nodelevels[i];
                                    // temppath joins levels with "/" but adds no separator after
                                    // the second-to-last entry. It is not used after this loop.
                                    if (i < nodelevels.Length - 2)
                                    {
                                        temppath = temppath + "/";
                                    }
                                }
                            }
                        }

                        // target with non-ending element
                        try
                        {
                            // Walks to the parent of the leaf, staying on the last level found
                            // when a step fails, and builds the parent path. For
                            // "Asset/Values/Standard/GUID", temppath becomes
                            // "Asset/Values/Standard" and the leaf step is "GUID".
                            nodelevels = xmlPath.Split('/');
                            temppath = "";
                            previousNode = xmlBaseFileModOps;
                            currentNode = xmlBaseFileModOps;
                            XmlNode nIterator;
                            for (int i = 0; i < nodelevels.Length - 1; i++)
                            {
                                if (nodelevels[i].Length != 0)
                                {
                                    nIterator = previousNode.SelectSingleNode(nodelevels[i]);
                                    if (nIterator != null)
                                        previousNode = nIterator;
                                    temppath = temppath + nodelevels[i];
                                    if (i < nodelevels.Length - 2)
                                    {
                                        temppath = temppath + "/";
                                    }
                                }
                            }
                            // Only the element name and its text are copied, without attributes or
                            // child elements, and the copy replaces the existing leaf in the base.
                            XmlNode refreshnode = xmlBaseFile.CreateElement(sourcenode.Name);
                            refreshnode.InnerText = sourcenode.InnerText;
                            XmlNode templateValue = xmlBaseFileModOps.SelectSingleNode(temppath);
                            XmlNode targetnode = templateValue.SelectSingleNode(nodelevels[nodelevels.Length - 1]);
                            // Any failure in this block, such as no parent or leaf found, is
                            // swallowed, so that path is left unchanged.
                            templateValue.ReplaceChild(refreshnode, targetnode);
                        }
                        catch
                        {
                            // end of non-ending element
                        }
                    }
                }
            }
            // cleanup
            XmlNode xmlRoot = xmlBaseFile.SelectSingleNode("//ModOps/ModOp");
            // The "//" path searches the whole base document, so every VectorElement directly
            // under an Item is removed.
            XmlNodeList itemlist = xmlRoot.SelectNodes("//Item/VectorElement");
            foreach (XmlNode node in itemlist)
            {
                node.ParentNode.RemoveChild(node);
            }

            // The GUID attribute is reset from Standard/GUID after the overlay, so it matches the
            // merged content.
            string xmlGUID = xmlRoot.SelectSingleNode("//Standard/GUID").InnerText;

            XmlAttribute xmlAttributeGUID = xmlBaseFile.CreateAttribute("GUID");
            xmlAttributeGUID.Value = xmlGUID;
            xmlRoot = xmlBaseFile.SelectSingleNode("//ModOps/ModOp");
            xmlRoot.Attributes.SetNamedItem(xmlAttributeGUID);

            xmlBaseFile.Save(xmlTarget);
            return;
        }

        /// <summary>
        /// Loads the texts file named by modtool_language from the source folder and stores each
        /// Text's GUID and Text pair in translator. It returns 1 when it finishes.
        /// </summary>
        private static int ReadDictionary(string language)
        {
            Console.Write($"reading language file...");

            XmlDocument xmlTextFile = new XmlDocument();
            xmlTextFile.Load($"{src_folder}{modtool_language}");

            XmlNode xmlContent = xmlTextFile.DocumentElement;

            foreach (XmlNode xmlNode in xmlContent.SelectNodes("//Texts/Text"))
            {
                translator.Add(xmlNode.SelectSingleNode("GUID").InnerText, xmlNode.SelectSingleNode("Text").InnerText);
            }
            Console.WriteLine("done.");
            return 1;
        }

        /// <summary>
        /// Returns an empty string for unknown GUIDs. Callers treat an empty result, or one that is
        /// too short, as "no translation".
        /// </summary>
        private static string translate(string guid)
        {
            if (translator.ContainsKey(guid))
            {
                return translator[guid];
            }
            return "";
        }

        /// <summary>
        /// Returns full paths of files in the folder only, not in subfolders. A missing folder
        /// throws.
        /// </summary>
        private static string[] FileList(string root, string filter = "*.xml")
        {
            DirectoryInfo di = new DirectoryInfo(root);
            return di.GetFiles(filter).Select(file => file.FullName).ToArray();
        }
        /// <summary>
        /// The XPath is relative to the given node. On a detached clone, a "//" path searches only
        /// that clone's own tree, which is why extract_assets reads values from clones.
        /// </summary>
        public static string xmlGetValue(XmlNode clone, string strXpath)
        {
            XmlNode xmlTempNode = clone.SelectSingleNode(strXpath);
            if (xmlTempNode != null)
            {
                return xmlTempNode.InnerText;
            }
            return "";
        }

        public static void completeAsset(string infile, string outfile)
        {
            XmlDocument xmlBaseAssetDocument = new XmlDocument();
            XmlDocument xmlCompleteAsset = new XmlDocument();
        }

        /// <summary>
        /// With a GUID, extracts only that asset, and with -f also its base asset chain through
        /// recursion, so the merge step finds the base file. Without a GUID, every asset whose
        /// Template contains a selected name, or which has a BaseAssetGUID, is written out. Assets
        /// with a BaseAssetGUID go to the BaseAssetGUID subfolder; all others go to the output
        /// folder.
        /// </summary>
        public static void extract_assets(XmlDocument xmlSourceFile, string guidonly = "")
        {
            XmlDocument xmlExtractedFile = new XmlDocument();
            XmlNode rootSource = xmlSourceFile.DocumentElement;

            Console.Write($"extracting assets...");

            Directory.CreateDirectory(modtool_out + "\\BaseAssetGUID");
            if (guidonly.Length > 0)
            {
                // The GUID is placed unquoted in the predicate, so XPath compares it as a number
                // with the asset's GUID text.
                XmlNode sourcenode = rootSource.SelectSingleNode("//Asset[Values/Standard/GUID=" + guidonly + "]");

                if (sourcenode != null)
                {
                    XmlNode xmlClone = sourcenode.CloneNode(true);
                    string xmlGUID = xmlGetValue(xmlClone, "//Values/Standard/GUID");
                    string xmlName = xmlGetValue(xmlClone, "//Values/Standard/Name");
                    string xmlTemplate = xmlGetValue(xmlClone, "Template");
                    string xmlBaseAssetGUID = xmlGetValue(xmlClone, "BaseAssetGUID");

                    // An asset without a Name is named after its GUID. Assets without a GUID are
                    // not written.
                    if (xmlName.Length == 0)
                    {
                        xmlName = xmlGUID;
                    }

                    if (xmlGUID.Length > 0)
                    {
                        string outputfile = makeFileName(xmlGUID, xmlName);
                        string body = "<ModOps><ModOp GUID='" + xmlGUID + "' Type='Replace' Path ='/'></ModOp></ModOps>";
                        xmlExtractedFile.Load(new StringReader(body));
                        XmlNode ModOps = xmlExtractedFile.DocumentElement.SelectSingleNode("/ModOps/ModOp");
                        XmlNode ModOp = xmlExtractedFile.ImportNode(xmlClone, true);
                        ModOps.AppendChild(ModOp);

                        if (xmlBaseAssetGUID.Length > 0)
                        {
                            xmlExtractedFile.Save($@"{modtool_out}\BaseAssetGUID\{outputfile}");
                            if (modtool_fix == true)
                            {
                                extract_assets(xmlSourceFile, xmlBaseAssetGUID);
                            }
                        }
                        else
                        {
                            xmlExtractedFile.Save($@"{modtool_out}\{outputfile}");
                        }
                    }
                }
            }
            else
            {
                // xmlExtractedFile is reused and reloaded with a fresh ModOps body for each asset.
                XmlNodeList xmlAssets = rootSource.SelectNodes("//Assets/Asset");
                if (modtool_templates_list != null)
                {
                    templates_used = modtool_templates_list;
                }
                int filenum = 0;
                foreach (XmlNode childNode in xmlAssets)
                {
                    XmlNode xmlClone = childNode.CloneNode(true);
                    if (filenum % 100 == 0)
                    {
                        outputFixer("Extracting...", filenum.ToString(), xmlAssets.Count.ToString());
                    }
                    filenum++;

                    string xmlGUID = xmlGetValue(xmlClone, "//Values/Standard/GUID");
                    string xmlName = xmlGetValue(xmlClone, "//Values/Standard/Name");
                    string xmlTemplate = xmlGetValue(xmlClone, "Template");
                    string xmlBaseAssetGUID = xmlGetValue(xmlClone, "BaseAssetGUID");
                    foreach (string template in templates_used)
                    {
                        // Assets with a BaseAssetGUID match on the first template in the list
                        // whatever their template is. The break then ends the loop, so each asset
                        // is written once.
                        if (xmlTemplate.Contains(template) || xmlBaseAssetGUID.Length > 0)
                        {
                            if (xmlName.Length == 0)
                            {
                                xmlName = xmlGUID;
                            }
                            if (xmlGUID.Length > 0)
                            {
                                string outputfile = makeFileName(xmlGUID, xmlName);

                                string body = "<ModOps><ModOp GUID='" + xmlGUID + "' Type='Replace' Path ='/'></ModOp></ModOps>";
                                xmlExtractedFile.Load(new StringReader(body));
                                XmlNode ModOps = xmlExtractedFile.DocumentElement.SelectSingleNode("/ModOps/ModOp");
                                XmlNode ModOp = xmlExtractedFile.ImportNode(xmlClone, true);
                                ModOps.AppendChild(ModOp);

                                if (xmlBaseAssetGUID.Length > 0)
                                {
                                    xmlExtractedFile.Save($@"{modtool_out}\BaseAssetGUID\{outputfile}");
                                }
                                else
                                {
                                    xmlExtractedFile.Save($@"{modtool_out}\{outputfile}");

                                    // Copies into extra folders only when -m is set, and only for
                                    // top-level assets.
                                    xmlSaveToFolders(xmlExtractedFile, outputfile, xmlTemplate);
                                }
                            }
                            break;
                        }
                    }
                }
            }
            Console.WriteLine($"done.");
            return;
        }

        /// <summary>
        /// In -m mode, copies files of certain templates into sibling folders of the output folder.
        /// Some templates also get a copy in an "org" subfolder. Without -m, or for other
        /// templates, nothing is written.
        /// </summary>
        public static void xmlSaveToFolders(XmlDocument xmlTargetFile, string targetname, string template)
        {
            string targetfolder = "";
            if (modtool_modtool == true)
            {
                if (template.Equals("RewardPool"))
                {
                    targetfolder = "RewardPool";
                    Directory.CreateDirectory($@"{modtool_out}\..\{targetfolder}");
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    return;
                }
                if (template.Equals("ProductionChain"))
                {
                    targetfolder = "ProductionChain";
                    Directory.CreateDirectory($@"{modtool_out}\..\{targetfolder}");
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    return;
                }
                if (template.Equals("RewardItemPool"))
                {
                    targetfolder = "RewardItemPool";
                    Directory.CreateDirectory($@"{modtool_out}\..\{targetfolder}");
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    return;
                }
                if (template.Equals("ItemEffectTargetPool"))
                {
                    targetfolder = "_lEffects";
                    Directory.CreateDirectory($@"{modtool_out}\..\{targetfolder}");
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    return;
                }
                if (template.Equals("PopulationLevel7"))
                {
                    targetfolder = "PopulationLevel7";
                    Directory.CreateDirectory($@"{modtool_out}\..\{targetfolder}\org");
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    targetfolder = @"PopulationLevel7\\org";
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    return;
                }

                if (template.Contains("ResidenceBuilding"))
                {
                    targetfolder = "_lResidents";
                    Directory.CreateDirectory($@"{modtool_out}\..\{targetfolder}\org");
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    targetfolder = @"_lResidents\org";
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    return;
                }

                if (template.Equals("Region"))
                {
                    targetfolder = "_lRegion";
                    Directory.CreateDirectory($@"{modtool_out}\..\{targetfolder}\org");
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    targetfolder = @"_lRegion\org";
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    return;
                }
                if (template.Equals("Trigger"))
                {
                    targetfolder = "Trigger";
                    Directory.CreateDirectory($@"{modtool_out}\..\{targetfolder}");
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    return;
                }
                if (template.Equals("FeatureUnlock"))
                {
                    targetfolder = "FeatureUnlock";
                    Directory.CreateDirectory($@"{modtool_out}\..\{targetfolder}");
                    xmlTargetFile.Save($@"{modtool_out}\..\{targetfolder}\{targetname}");
                    return;
                }
            }
        }

        /// <summary>
        /// Appends to fullpath the path of each element holding text, below the given node.
        /// Same-named siblings are counted from 1, and from the second one on the index is added:
        /// the second Item under Costs gives "Costs/Item[2]/...". Started from FixFile's Asset,
        /// paths begin with "Asset". Elements without any child nodes add no path, so empty
        /// elements are not copied.
        /// </summary>
        public static void findAllNodes(XmlNode node, string xmlfullpath)
        {
            XmlNodeList mynodelist = node.ParentNode.SelectNodes(node.Name);
            xmlfullpath = xmlfullpath + node.Name;
            int i = 0;

            foreach (XmlNode mynode in mynodelist)
            {
                i = i + 1;
                foreach (XmlNode childnode in mynode.ChildNodes)
                {
                    if (childnode.Name == "#text")
                    {
                        if (i > 1)
                        {
                            fullpath = fullpath + xmlfullpath + "[" + i.ToString() + "]" + Environment.NewLine;
                        }
                        else
                        {
                            fullpath = fullpath + xmlfullpath + Environment.NewLine;
                        }
                    }
                    else
                    {
                        if (i > 1)
                        {
                            findAllNodes(childnode, xmlfullpath + "[" + i.ToString() + "]" + "/");
                        }
                        else
                        {
                            findAllNodes(childnode, xmlfullpath + "/");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the folder has no files and no subfolders.
        /// </summary>
        public bool IsDirectoryEmpty(string path) => !Directory.EnumerateFileSystemEntries(path).Any();

        /// <summary>
        /// Post-processes each output file in place. It removes all VectorElement nodes, adds
        /// translated comments with -c, and fills missing Cost ingredients. It then saves the file,
        /// adds its ModOp to the collector with -m, and moves it into a folder named after its
        /// template with -t. A file that cannot be loaded ends the process with code 2.
        /// </summary>
        public static int formatXML(string[] oFiles)
        {
            string[] components1 = { "1010017", "114356", "114402", "1010207", "1010218", "1010196" };
            string[] components2 = { "1010017", "1010196", "1010205", "1010218", "1010207", "1010202" };
            XmlDocument xmlTargetFile = new XmlDocument();
            int filenum = 0;
            Console.Write($"formatting assets...");
            foreach (string oFile in oFiles)
            {
                if (filenum % 50 == 0)
                {
                    outputFixer("Formatting...", filenum.ToString(), oFiles.Length.ToString());
                }
                filenum++;
                try
                {
                    xmlTargetFile.Load(oFile);
                }
                catch
                {
                    Console.WriteLine("Fixer error " + oFile);
                    Environment.Exit(2);
                }
                XmlNode root = xmlTargetFile.DocumentElement;
                XmlNodeList itemlist = root.SelectNodes("//VectorElement");
                foreach (XmlNode node in itemlist)
                {
                    node.ParentNode.RemoveChild(node);
                }
                if (modtool_comments == true)
                {
                    XmlNodeList xmlCommentedProperties = root.SelectNodes("//*");
                    XmlNode commentNode = null;
                    foreach (XmlNode xmlCommentedProperty in xmlCommentedProperties)
                    {
                        // Only elements named in prop_result and holding no child markup get a
                        // comment, taken from translating their text as a GUID.
                        if (prop_result.Contains(xmlCommentedProperty.Name) && !xmlCommentedProperty.InnerXml.Contains("<"))
                        {
                            string comment = translate(xmlCommentedProperty.InnerText);
                            // Translations of three characters or fewer are skipped.
                            if (comment.Length > 3)
                            {
                                foreach (char c in Path.GetInvalidFileNameChars())
                                {
                                    comment = comment.Replace(c, '_');
                                }
                                // Characters outside U+0020 to U+00FF are removed, and < > ! are
                                // stripped as well.
                                comment = Regex.Replace(comment, @"[^\u0020-\u00ff]+", "");
                                comment = comment.Replace("<", string.Empty);
                                comment = comment.Replace(">", string.Empty);
                                comment = comment.Replace("!", string.Empty);
                                // Repeated, because one pass turns "---" into "--". XML comments
                                // may not contain "--", and the added trailing space keeps them
                                // from ending in "-".
                                while (comment.Contains("--"))
                                {
                                    comment = comment.Replace("--", "-");
                                }
                                
                                // Longer texts are cut to 128 characters and marked with "...".
                                // For example, a 200-character text becomes a leading space, 128
                                // characters, then "... ".
                                if (comment.Length>128)
                                {
                                    comment = " " + comment.Substring(0, Math.Min(comment.Length, 128)) + "... ";
                                }
                                else
                                {
                                    comment = " " + comment + " ";
                                }
                                try
                                {
                                    commentNode = xmlTargetFile.CreateComment(comment);
                                }
                                catch
                                {
                                    Console.WriteLine(comment);
                                }
                                if (xmlCommentedProperty.ParentNode != null)
                                {
                                    try
                                    {
                                        xmlCommentedProperty.ParentNode.InsertAfter(commentNode, xmlCommentedProperty);
                                    }
                                    catch
                                    {
                                        Console.WriteLine(comment);
                                    }
                                }
                            }

                        }
                    }
                }
                // Region LUTs

                XmlNode xmlRegion = xmlTargetFile.SelectSingleNode("//Building/AssociatedRegions");
                string xmlTemplate = xmlTargetFile.SelectSingleNode("//Asset/Template").InnerText;
                // The first six Cost items are checked. Item i gets entry i-1 of components1 when
                // AssociatedRegions contains "Africa", otherwise entry i-1 of components2. When
                // there is no AssociatedRegions element, the null access throws and the catch uses
                // components2. An existing Ingredient is kept.
                for (int i = 1; i <= 6; i++)
                {
                    XmlNode cost_node = xmlTargetFile.SelectSingleNode("//Cost/Costs/Item[" + i.ToString() + "]");
                    if (cost_node != null)
                    {
                        XmlNode veh = cost_node.SelectSingleNode("VectorElement");

                        if (veh != null)
                        {
                            cost_node.RemoveChild(veh);
                        }
                        XmlNode ingredNode = xmlTargetFile.CreateElement("Ingredient");
                        try
                        {
                            if (xmlRegion.InnerText.Contains("Africa"))
                            {
                                ingredNode.InnerText = components1[i - 1];
                            }
                            else
                            {
                                ingredNode.InnerText = components2[i - 1];
                            }
                        }
                        catch
                        {
                            ingredNode.InnerText = components2[i - 1];
                        }
                        if (cost_node.SelectSingleNode("Ingredient") ==null)
                        {
                            cost_node.AppendChild(ingredNode);
                        }
                    }
                }
                xmlTargetFile.Save(oFile);

                if (modtool_modtool == true)
                {
                    XmlNode rootModOps = assets.DocumentElement.SelectSingleNode("/ModOps");
                    XmlNode nodeAppend = xmlTargetFile.DocumentElement.SelectSingleNode("//ModOp");
                    XmlNode nodeAppend2 = assets.ImportNode(nodeAppend, true);
                    rootModOps.AppendChild(nodeAppend2);
                }
                // The move happens after saving. The template folder is created first, and a file
                // already present there makes the move throw.
                if (modtool_templates == true)
                {
                    Directory.CreateDirectory(modtool_out + "\\" + xmlTemplate);
                    File.Move(oFile, modtool_out + "\\" + xmlTemplate + "\\" + Path.GetFileName(oFile));
                }
            }
            Console.WriteLine($"done.");
            return 0;
        }

        /// <summary>
        /// Collects the names of every element in properties.xml whose whole text is "0". A name
        /// can appear more than once; the list is used only for membership tests.
        /// </summary>
        private static List<string> ReadProperties()
        {
            string propertiesfile = $"{src_folder}properties.xml";
            XmlDocument xmlProperties = new XmlDocument();
            xmlProperties.Load(propertiesfile);

            XmlNodeList xmlResults = xmlProperties.DocumentElement.SelectNodes("//*");
            List<string> result = new List<string>();

            Console.Write($"reading properties file...");
            foreach (XmlNode node in xmlResults)
            {
                if (node.InnerText.Equals("0"))
                {
                    result.Add(node.Name);
                }
            }
            Console.WriteLine("done.");
            return result;
        }

        /// <summary>
        /// Overwrites fixer.txt with three lines: stage label, current count and total.
        /// </summary>
        public static void outputFixer(string t, string n, string filelen)
        {
            string outputstring = t + Environment.NewLine + n + Environment.NewLine + filelen;
            swFixer(outputstring, false);
        }
        /// <summary>
        /// With mode false the file is overwritten; with mode true the text is appended.
        /// </summary>
        public static void swFixer(string text, bool mode)
        {
            using (StreamWriter sw = new StreamWriter("fixer.txt", mode))
            {
                sw.WriteLine(text);
            }
        }

        /// <summary>
        /// Counts the data*.rda files in maindata and tries data(n-1) down to data0, highest number
        /// first. Missing numbers are skipped. Extraction stops once assets.xml, properties.xml,
        /// templates.xml and texts_english.xml are all in the output folder, whatever language was
        /// chosen.
        /// </summary>
        public void rdaExtract(string rda, string filter, string output)
        {
            for (int i = FileList(rda + "\\maindata", "data*.rda").Length - 1; i >= 0; i--)
            {
                string infile = $@"{rda}\maindata\data" + i.ToString() + ".rda";
                if (File.Exists(infile))
                {
                    Directory.CreateDirectory(output);

                    ModTool.RDAFileExtension.ExtractAll(infile, output, filter, true);
                    if (File.Exists($@"{output}\assets.xml") && File.Exists($@"{output}\properties.xml") && File.Exists($@"{output}\templates.xml") && File.Exists($@"{output}\texts_english.xml"))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the translated text when there is one, cuts it to 64 characters and replaces
        /// invalid file-name characters with "_". For example, GUID "100" with the name "A/B" gives
        /// "100 [A_B].xml". Main's -f step relies on the "GUID [" prefix.
        /// </summary>
        public static string makeFileName(string guid, string name)
        {
            if (!modtool_language.Equals("none"))
            {
                String translated = translate(guid);
                if (translated.Length > 0)
                {
                    name = translated;
                }
            }
            name = name.Substring(0, Math.Min(name.Length, 64));
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            string filename = guid + " [" + name + "].xml";
            return filename;
        }
    }
}
