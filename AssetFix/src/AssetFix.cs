/*
 * A command-line tool that edits game asset XML and a world map XML file, with Main choosing a
 * mode from the shape of the arguments. The world map modes rewrite world_map_01.xml under the
 * folder in AnnoMods, which Main sets before calling them. Their work covers copying or deleting
 * the entries tied to a GUID, replacing spline points, and dumping coordinates. The default mode
 * fills the static translator and prop_result first. It then rebuilds a partial asset in FixFile:
 * first on its base asset file, and then, for templates in fixlist, on a canonical skeleton built
 * from templates.xml and properties.xml. formatXML then post-processes the written target. FixFile
 * depends on findAllNodes filling the shared fullpath buffer, which FixFile clears before each
 * use.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.IO;
using System.Linq.Expressions;
using ModTool;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.XPath;

namespace AssetFix
{
    /// <summary>
    /// Nearly everything here is static; the instance Main creates is used only to reach the help
    /// and extract methods.
    /// </summary>
    public class AssetFix
    {

        /// <summary>
        /// Main loads this with an empty ModOps root before the asset-fix work begins.
        /// </summary>
        public static XmlDocument assets = new XmlDocument();
        /// <summary>
        /// Set when "-c" is among the arguments; formatXML then inserts a translated name comment
        /// after matching value elements.
        /// </summary>
        public static bool modtool_comments = false;
        /// <summary>
        /// Starts true, so Main runs the dependency repair against the base asset file by default.
        /// </summary>
        public static bool modtool_fix = true;
        public static bool modtool_templates = false;
        /// <summary>
        /// Maps a GUID string to its display text. ReadDictionary fills it from the language file
        /// and translate reads it; a GUID that appears twice in that file makes Dictionary.Add
        /// throw.
        /// </summary>
        public static Dictionary<string, string> translator = new Dictionary<string, string>();

        /// <summary>
        /// A relative path, so it resolves against the working directory; properties.xml,
        /// templates.xml and the texts file are all read from here.
        /// </summary>
        private static string src_folder = @"..\source_xml\";
        /// <summary>
        /// The mod root folder, taken from args[0] in the world map modes; every world_map_01.xml
        /// path is built by appending to it, so it must be set before those methods run.
        /// </summary>
        private static string AnnoMods = "";

        /// <summary>
        /// One template name per line from used_templates.txt, read in Main.
        /// </summary>
        public static string[] modtool_templates_list = null; 
        /// <summary>
        /// Only assets whose Template text is one of these names get rebuilt on a canonical
        /// skeleton in Main; others skip that step.
        /// </summary>
        public static string[] fixlist = new string[] { "Guildhouse", "SlotFactoryBuilding7", "WarShip", "TradeShip", "CultureBuilding", "FactoryBuilding7", "StreetBuilding", "HarborWarehouse7", "Warehouse", "HarborLandingStage7", "OilPumpBuilding", "HarborOffice", "FarmBuilding", "QuestItem", "PublicServiceBuilding", "PowerplantBuilding", "HarborWarehouseStrategic", "HarborDepot", "FreeAreaBuilding", "HeavyFreeAreaBuilding", "Product", "HeavyFactoryBuilding", "PublicServiceBuildingWithBus", "Market", "CityInstitutionBuilding", "Shipyard", "HarborBuildingAttacker", "RepairCrane", "CultureBuildingColony", "BuildPermitBuilding", "BuildPermitModules", "ItemSpecialAction", "GuildhouseItem", "TownhallItem", "CultureItem", "ShipSpecialist", "DivingBellShip", "VehicleItem", "HarborOfficeItem", "FactoryBuilding7_Arctic", "FreeAreaBuilding_Arctic", "FarmBuilding_Arctic", "Monument_with_Shipyard", "AirShip", "HeavyFreeAreaBuilding_Arctic", "Heater_Arctic", "SlotFactoryBuilding7_Arctic", "TradeShipPermit", "ResearchCenter", "BuffFactoryModule", "CityInstitutionBuilding_Africa", "WorkAreaRiverBuilding", "ItemSet", "FactoryBuilding7_BuildPermit", "HarborLandingStage7_BuildPermit", "DocklandModuleRepair", "DocklandModule", "HarborOrnament", "Restaurant", "TowerRestaurant", "Multifactory", "FreeAreaRecipeBuilding", "FreeAreaBuilding_BuildPermit", "FarmBuilding_BuildPermit", "Hacienda", "VisitorPier", "VisitorPierColony" };
        public static string[] templates_used = new string[] { "Slot", "Street", "Projectile", "WorkAreaSlot", "HarborWarehouseSlot7", "FeatureUnlock", "River", "Guildhouse", "SlotFactoryBuilding7", "WorkArea", "WarShip", "TradeShip", "ExplodingProjectile", "CultureBuilding", "FactoryBuilding7", "StreetBuilding", "HarborWarehouse7", "Warehouse", "QuestLighthouse", "HarborLandingStage7", "OilPumpBuilding", "HarborOffice", "AssetPool", "FarmBuilding", "Farmfield", "QuestItem", "Tree", "PublicServiceBuilding", "PowerplantBuilding", "HarborWarehouseStrategic", "HarborDepot", "FreeAreaBuilding", "HeavyFreeAreaBuilding", "Product", "HeavyFactoryBuilding", "ResidenceBuilding", "PublicServiceBuildingWithBus", "Market", "Monument", "CityInstitutionBuilding", "Shipyard", "HarborBuildingAttacker", "RepairCrane", "Fertility", "ResidenceBuilding7_Colony", "OrnamentalBuilding", "OrnamentalModule", "WorkforceConnector", "CultureBuildingColony", "BuildPermitBuilding", "BuildPermitModules", "ItemSpecialAction", "GuildhouseItem", "TownhallItem", "VehicleBuff", "GuildhouseBuff", "TownhallBuff", "CultureItem", "ShipSpecialist", "DivingBellShip", "ResidenceBuilding7_Arctic", "RewardItemPool", "VehicleItem", "HarborOfficeItem", "PopulationLevel7", "FactoryBuilding7_Arctic", "FreeAreaBuilding_Arctic", "FarmBuilding_Arctic", "Monument_with_Shipyard", "ProductionChain", "ConstructionCategory", "RewardPool", "AirShip", "ResidenceBuilding7_BuildPermit", "IrrigationPropagationSource", "HeavyFreeAreaBuilding_Arctic", "Heater_Arctic", "SlotFactoryBuilding7_Arctic", "Portrait", "WorkAreaRiverSlot", "TradeShipPermit", "ResearchCenter", "BuffFactoryModule", "ProgressLevel", "CityInstitutionBuilding_Africa", "ProductStorageList", "WorkAreaRiverBuilding", "ProgressBalancing", "ItemSet", "HarbourOfficeBuff", "FactoryBuilding7_BuildPermit", "Godlike", "ItemEffectTargetPool", "HarborLandingStage7_BuildPermit", "TradeContractFeature", "DocklandModuleRepair", "DocklandModule", "HarborOrnament", "Recipe", "Restaurant", "TowerRestaurant", "Multifactory", "FreeAreaRecipeBuilding", "Target", "FreeAreaBuilding_BuildPermit", "FarmBuilding_BuildPermit", "Hacienda", "AdditionalModule", "RecipeFarm", "BuffFactoryCulture", "IrrigationPropagationSourceNoSlot", "Palace", "PalaceModule", "ConstructionMenu", "WorkforceMenu", "CultureBuff", "PalaceMinistry", "ResidenceBuilding-Unique", "ProductList", "Busstop", "ResidenceBuilding7_Hotel", "DocklandPierModule", "DocklandItemModule", "DocklandStorageModule", "DocklandMain", "Profile_3rdParty_ItemCrafter", "VisitorPier", "VisitorPierColony", "Trigger", "FeatureUnlock" };

        public FileSystemWatcher FileWatcher = null;

        public List<RDAFile> FileWatcher_ToUpdate = new List<RDAFile>();
        public bool FileWatcher_Updating = false;

        public static long tasks = 0;

        /// <summary>
        /// Starts as args[0]. It is switched to targetFile after a successful dependency repair, so
        /// the template merge reads the repaired file instead of the original.
        /// </summary>
        public static string partialFile;

        /// <summary>
        /// The output path (args[1]); FixFile saves to it and formatXML then reloads and overwrites
        /// it.
        /// </summary>
        public static string targetFile;

        private static void parseCMD(string[] args)
        {
            foreach (string s in args)
            {
                

            }



            



        }

        /// <summary>
        /// Removes from the world map every spline whose Name contains "_" + newguid or newguid +
        /// "_", together with its key, and every group whose Name contains newguid. The match is a
        /// substring test, so the GUID only has to appear inside a longer name.
        /// </summary>
        private static void deleteWorldMap(string newguid)
        {

            XmlDocument xmlWorldMap = new XmlDocument();
            xmlWorldMap.Load(AnnoMods + "\\[Sessions] ModTool\\data\\graphics\\ui\\3d_objects\\world_map\\world_map_01.xml");
            XmlNode rootWorldMap = xmlWorldMap.DocumentElement;
            // Because the second XPath starts with //, it searches the whole document for v/Name,
            // not only below SplineData.
            XmlNodeList nlV = rootWorldMap.SelectSingleNode("//SplineData").SelectNodes("//v/Name");
            foreach (XmlNode n1 in nlV)
            {
                if (n1.InnerText.Contains("_" + newguid) || n1.InnerText.Contains(newguid + "_"))
                {
                    // Splines are stored as alternating k and v siblings, so the key of a spline
                    // is the element just before its v; a v with no previous sibling would leave
                    // nk null here.
                    XmlNode nk = n1.ParentNode.PreviousSibling;
                    if (nk.Name == "k" && nk.InnerXml.Contains(newguid))
                    {
                        // Removes the whole "v" entry and its matching key. The two are handled
                        // as a pair so the key list and the value list stay aligned.
                        n1.ParentNode.ParentNode.RemoveChild(n1.ParentNode);
                        nk.ParentNode.RemoveChild(nk);
                    }
                }
            }
            // Unlike the spline search, "i/Name" is relative, so only the direct i children of
            // Groups are examined.
            XmlNodeList nlG = rootWorldMap.SelectSingleNode("//DummyRoot/Groups").SelectNodes("i/Name");
            foreach (XmlNode n2 in nlG)
            {
                if (n2.InnerText.Contains(newguid))
                {
                    n2.ParentNode.ParentNode.RemoveChild(n2.ParentNode);
                }
            }
            // The map file is overwritten in place with the pruned document.
            xmlWorldMap.Save(AnnoMods + "\\[Sessions] ModTool\\data\\graphics\\ui\\3d_objects\\world_map\\world_map_01.xml");
        }

        /// <summary>
        /// Creates world map entries for newguid by copying the entries whose names contain the
        /// literal "180023". Each copy gets a fresh Id and has newguid put in place of "180023".
        /// New Ids count up from IdCounter + 1, and the counter is written back as the last Id
        /// used. For example, if IdCounter is 500 and four Ids are assigned, the copies get 501 to
        /// 504 and IdCounter becomes 504.
        /// </summary>
        private static void fixWorldMap(string newguid, string xpos, string ypos)
        {

            XmlDocument xmlWorldMap = new XmlDocument();
            int ID = 0;

            xmlWorldMap.Load(AnnoMods + "\\[Sessions] ModTool\\data\\graphics\\ui\\3d_objects\\world_map\\world_map_01.xml");
            XmlNode rootWorldMap = xmlWorldMap.DocumentElement;
            ID = int.Parse(rootWorldMap.SelectSingleNode("//IdCounter").InnerText) + 1;
            XmlNode xn = rootWorldMap.SelectSingleNode("//SplineData");
            XmlNodeList nlV = xn.SelectNodes("//v/Name");
            int firstSpecialFlagFound = 0;
            // The new k and v nodes are appended to the same parent as the source pair, k first
            // and v second, which keeps the list alternating.
            foreach (XmlNode n1 in nlV)
            {
                if (n1.InnerText.Contains("180023"))
                {
                    XmlNode nk = n1.ParentNode.PreviousSibling;
                    if (nk.Name == "k")
                    {
                        // The copy is taken before any change, so the source spline keeps its
                        // name, Id and points.
                        XmlNode v = n1.ParentNode.Clone();
                        XmlNode nk1 = null;
                        if (nk.InnerXml.Contains("180023"))
                        {
                            nk1 = nk.Clone();
                            nk1.InnerText = nk1.InnerText.Replace("180023", newguid);
                            XmlNode v1 = v.SelectSingleNode("//Name");
                            v1.InnerText = v1.InnerText.Replace("180023", newguid);
                            v.SelectSingleNode("//Id").InnerText = ID.ToString();
                            ID++;

                            //special flags for all cities..
                            if (firstSpecialFlagFound == 0)
                            {
                                firstSpecialFlagFound = 1;
                                XmlNode nk3 = nk1.Clone();
                                XmlNode nk4 = nk1.Clone();
                                XmlNode v3 = v.Clone();
                                XmlNode v4 = v.Clone();
                                nk3.InnerText = "XXX_" + newguid;
                                n1.ParentNode.ParentNode.AppendChild(nk3);
                                v3.SelectSingleNode("//Id").InnerText = ID.ToString();
                                ID++;
                                v3.SelectSingleNode("//Name").InnerText = "XXX_" + newguid;
                                // The i entries are stripped, so the placeholder splines start
                                // with no points; replaceSplines can fill them later.
                                XmlNodeList xn3 = v3.SelectNodes("//i");
                                foreach (XmlNode ni in xn3)
                                {
                                    ni.ParentNode.RemoveChild(ni);
                                }
                                n1.ParentNode.ParentNode.AppendChild(v3);

                                nk4.InnerText = newguid + "_XXX";
                                n1.ParentNode.ParentNode.AppendChild(nk4);
                                v4.SelectSingleNode("//Id").InnerText = ID.ToString();
                                ID++;
                                v4.SelectSingleNode("//Name").InnerText = newguid + "_XXX";
                                XmlNodeList xn4 = v4.SelectNodes("//i");
                                foreach (XmlNode ni in xn4)
                                {
                                    ni.ParentNode.RemoveChild(ni);
                                }
                                n1.ParentNode.ParentNode.AppendChild(v4);
                            }
                            // The key is appended before its value, and after the placeholder
                            // pairs, so every k still sits directly before its v.
                            n1.ParentNode.ParentNode.AppendChild(nk1);




                            // The copied spline also loses its i entries and starts empty.
                            XmlNodeList xn2 = v.SelectNodes("//i");
                            foreach (XmlNode ni in xn2)
                            {
                                ni.ParentNode.RemoveChild(ni);
                            }
                            n1.ParentNode.ParentNode.AppendChild(v);
                        }
                    }
                }
            }

            // Replaces XXX with 180023 in every k and every v/Name in the document, not only in
            // the nodes added by this call.
            XmlNodeList xnk2 = xn.SelectNodes("//k");
            foreach (XmlNode nk2 in xnk2)
            {
                if (nk2.InnerText.Contains("XXX"))
                {
                    nk2.InnerText = nk2.InnerText.Replace("XXX", "180023");
                }
            }
            XmlNodeList nlV2 = xn.SelectNodes("//v/Name");
            foreach (XmlNode n2 in nlV2)
            {
                if (n2.InnerText.Contains("XXX"))
                {
                    n2.InnerText = n2.InnerText.Replace("XXX", "180023");
                }
            }


            // Each group whose Name contains 180023 is cloned and placed at the given position.
            // ypos goes into the z coordinate, because the map uses x and z for the ground plane.
            // Every Id inside the clone is renumbered from the running counter.
            xn = rootWorldMap.SelectSingleNode("//DummyRoot/Groups");
            XmlNodeList nlG = xn.SelectNodes("i/Name");
                
            foreach (XmlNode n in nlG)
            {
                
                if (n.InnerText.Contains("180023"))
                {
                    XmlNode workingN = n.ParentNode.Clone();
                    
                    XmlNode posX = workingN.SelectSingleNode("//Position/x");
                    XmlNode posZ = workingN.SelectSingleNode("//Position/z");
                    posX.InnerText = xpos;
                    posZ.InnerText = ypos;    
                    XmlNodeList xnN = workingN.SelectNodes("//Name");
                    foreach (XmlNode myN in xnN)
                    {
                        myN.InnerText = myN.InnerText.Replace("180023", newguid);
                    }
                    XmlNodeList xnI = workingN.SelectNodes("//Id");
                    foreach (XmlNode myI in xnI)
                    {
                        myI.InnerText = ID.ToString();
                        ID = ID + 1;
                    }
                    n.ParentNode.ParentNode.AppendChild(workingN);
                }
            }

            // ID always points one past the last assigned Id, so subtracting one stores the
            // highest Id in use.
            rootWorldMap.SelectSingleNode("//IdCounter").InnerText = (ID - 1).ToString();
            xmlWorldMap.Save(AnnoMods + "\\[Sessions] ModTool\\data\\graphics\\ui\\3d_objects\\world_map\\world_map_01.xml");

        }

        /// <summary>
        /// Evaluates the caller's XPath against the map root and writes one "x|z" line per matching
        /// node to splines.txt in the working directory. Each match must have x and z children, or
        /// InnerText is read from null.
        /// </summary>
        private static void readSplines(string strX)
        {

            XmlDocument xmlWorldMap = new XmlDocument();
            XmlNode xnx;
            XmlNode xnz;

            xmlWorldMap.Load(AnnoMods + "\\[Sessions] ModTool\\data\\graphics\\ui\\3d_objects\\world_map\\world_map_01.xml");
            XmlElement root = xmlWorldMap.DocumentElement;
            XmlNodeList nodes = root.SelectNodes(strX);

            // File.Delete does not throw when the file is missing, so the first run works, and
            // each run starts the output afresh.
            File.Delete("splines.txt");
            
            foreach (XmlNode node in nodes)
            {
                xnx = node.SelectSingleNode("x");
                xnz = node.SelectSingleNode("z");
                // The separator here is "|", while replaceSplines splits its input on ";", so this
                // output is not read back by that method as is.
                File.AppendAllText("splines.txt", xnx.InnerText + "|" + xnz.InnerText + Environment.NewLine);
            }
        }


        /// <summary>
        /// Works like readSplines, but writes the match count first and the coordinates after it,
        /// into splines_count.txt.
        /// </summary>
        private static void countSplines(string strX)
        {

            XmlDocument xmlWorldMap = new XmlDocument();
            XmlNode xnx;
            XmlNode xnz;

            xmlWorldMap.Load(AnnoMods + "\\[Sessions] ModTool\\data\\graphics\\ui\\3d_objects\\world_map\\world_map_01.xml");
            XmlElement root = xmlWorldMap.DocumentElement;
            XmlNodeList nodes = root.SelectNodes(strX);

            File.Delete("splines_count.txt");
            File.WriteAllText("splines_count.txt", nodes.Count.ToString());

            foreach (XmlNode node in nodes)
            {
                xnx = node.SelectSingleNode("x");
                xnz = node.SelectSingleNode("z");
                File.AppendAllText("splines_count.txt", xnx.InnerText + "|" + xnz.InnerText + Environment.NewLine);
            }
        }


        /// <summary>
        /// Reads splines.txt and replaces the ControlPoints and ApproximationPoints of the spline
        /// named from_to with the listed points. The first line is "fromGuid;toGuid;swapFlag" and
        /// each later line is "x;y;z". With a swap flag of "1", the spline named to_from gets the
        /// same points in reverse order. For example, points P1, P2, P3 give from_to P1, P2, P3 and
        /// to_from P3, P2, P1.
        /// </summary>
        private static void replaceSplines()
        {

            XmlDocument xmlWorldMap = new XmlDocument();
            XmlDocument xmlWorldMap2 = new XmlDocument();
            XmlNode xn;

            string[] stringSplines = File.ReadAllLines("splines.txt");
            string fromGuid = stringSplines[0].Split(';')[0];
            string toGuid = stringSplines[0].Split(';')[1];
            string swapFlag = stringSplines[0].Split(';')[2];
            xmlWorldMap.Load(AnnoMods + "\\[Sessions] ModTool\\data\\graphics\\ui\\3d_objects\\world_map\\world_map_01.xml");
            XmlNode root = xmlWorldMap.DocumentElement;

            // A template point in a separate document; each clone of it is filled and then
            // imported, since a node from xmlWorldMap2 cannot be appended to xmlWorldMap directly.
            xmlWorldMap2.LoadXml("<i><x></x><y></y><z></z></i>");
            XmlNode root2 = xmlWorldMap2.DocumentElement;


            XmlNodeList xnl;
            XmlNode xn1;

            // All existing points are removed first, so the result holds exactly the lines of the
            // file, not the old points plus new ones.
            xnl = root.SelectNodes("//SplineData/v[Name='" + fromGuid + "_" + toGuid + "']/ControlPoints/i");
            foreach (XmlNode node2 in xnl)
            {
                node2.ParentNode.RemoveChild(node2);
            }
            // If no spline has this name, xn is null and the first AppendChild throws.
            xn = root.SelectSingleNode("//SplineData/v[Name='" + fromGuid + "_" + toGuid + "']/ControlPoints");
            // The loop starts at 1 to skip the header line with the GUIDs and the flag.
            for (int i = 1; i < stringSplines.Length; i++) {
                string x = stringSplines[i].Split(';')[0];
                string y = stringSplines[i].Split(';')[1];
                string z = stringSplines[i].Split(';')[2];
                xn1 = root2.Clone();
                xn1.InnerXml = "<x>" + x + "</x><y>" + y + "</y><z>" + z + "</z>";
                xn.AppendChild(xmlWorldMap.ImportNode(xn1, true));


            }


            // Approximation points get the same list as the control points.
            xnl = root.SelectNodes("//SplineData/v[Name='" + fromGuid + "_" + toGuid + "']/ApproximationPoints/i");
            foreach (XmlNode node2 in xnl)
            {
                node2.ParentNode.RemoveChild(node2);
            }
            xn = root.SelectSingleNode("//SplineData/v[Name='" + fromGuid + "_" + toGuid + "']/ApproximationPoints");
            for (int i = 1; i < stringSplines.Length; i++)
            {
                string x = stringSplines[i].Split(';')[0];
                string y = stringSplines[i].Split(';')[1];
                string z = stringSplines[i].Split(';')[2];
                xn1 = root2.Clone();
                xn1.InnerXml = "<x>" + x + "</x><y>" + y + "</y><z>" + z + "</z>";
                xn.AppendChild(xmlWorldMap.ImportNode(xn1, true));
            }



            if (swapFlag == "1")
            {
                xnl = root.SelectNodes("//SplineData/v[Name='" + toGuid + "_" + fromGuid + "']/ControlPoints/i");
                foreach (XmlNode node2 in xnl)
                {
                    node2.ParentNode.RemoveChild(node2);
                }
                xn = root.SelectSingleNode("//SplineData/v[Name='" + toGuid + "_" + fromGuid + "']/ControlPoints");
                
                // The loop counts down to 1, so the reverse spline runs from the last file point
                // back to the first, and the header line is still skipped.
                for (int i = stringSplines.Length - 1; i >= 1; i--)
                {
                    string x = stringSplines[i].Split(';')[0];
                    string y = stringSplines[i].Split(';')[1];
                    string z = stringSplines[i].Split(';')[2];

                    xn1 = root2.Clone();
                    xn1.InnerXml = "<x>" + x + "</x><y>" + y + "</y><z>" + z + "</z>";
                    xn.AppendChild(xmlWorldMap.ImportNode(xn1, true));


                }


                xnl = root.SelectNodes("//SplineData/v[Name='" + toGuid + "_" + fromGuid + "']/ApproximationPoints/i");
                foreach (XmlNode node2 in xnl)
                {
                    node2.ParentNode.RemoveChild(node2);
                }
                xn = root.SelectSingleNode("//SplineData/v[Name='" + toGuid + "_" + fromGuid + "']/ApproximationPoints");
                for (int i = stringSplines.Length - 1; i >= 1; i--)
                {
                    string x = stringSplines[i].Split(';')[0];
                    string y = stringSplines[i].Split(';')[1];
                    string z = stringSplines[i].Split(';')[2];

                    xn1 = root2.Clone();
                    xn1.InnerXml = "<x>" + x + "</x><y>" + y + "</y><z>" + z + "</z>";
                    xn.AppendChild(xmlWorldMap.ImportNode(xn1, true));
                }



            }

            xmlWorldMap.Save(AnnoMods + "\\[Sessions] ModTool\\data\\graphics\\ui\\3d_objects\\world_map\\world_map_01.xml");
        }


        /// <summary>
        /// Prints 250 * sqrt(153 * picZ / 125 + 25.2169) / 153 - 27. For example, picZ = 0 gives
        /// sqrt(25.2169) ≈ 5.0216, then 250 * 5.0216 / 153 ≈ 8.205, and finally about -18.79.
        /// </summary>
        private static void CalcZ(double picZ)
        {
            Console.WriteLine((250.0 * Math.Sqrt((153.0 * picZ / 125.0) + 25.2169) / 153.0 - 27.0).ToString());
        }


        /// <summary>
        /// Ends the process with exit code 1 after printing usage. Main relies on that exit,
        /// because the code after its call reads args[2].
        /// </summary>
        private void ShortHelp()
        {
            Console.WriteLine("");
            Console.WriteLine("--------------------------------");
            Console.WriteLine("AssetFix 1.0, 2022 by Lornetec");
            Console.WriteLine("--------------------------------"); 
            Console.WriteLine("Syntax:");
            Console.WriteLine("AssetFix <asset.xml> <result.xml> <lang> [-c] [-y]");
            Console.WriteLine("");
            Console.WriteLine("AssetSplit -h for help");
            Console.WriteLine("");
            System.Environment.Exit(1);
        }
        
        
        /// <summary>
        /// Copies the first Group whose GUID child equals arg from ../source_xml/assets.xml into a
        /// new ModOps/ModOp document, saves it as __TEST.xml and exits with code 1. If no Group
        /// matches, SelectSingleNode returns null and Clone throws.
        /// </summary>
        private void Extract(string arg)
        {
            Console.WriteLine("");
            Console.WriteLine("--------------------------------");
            Console.WriteLine("AssetFix 1.0, 2022 by Lornetec");
            Console.WriteLine("--------------------------------");
            Console.WriteLine("");

           XmlDocument xmlBaseFile = new XmlDocument();
           XmlDocument xmlNew = new XmlDocument();

            xmlBaseFile.Load("..\\source_xml\\assets.xml");


            xmlNew.LoadXml("<ModOps><ModOp></ModOp></ModOps>");

            XmlElement root = xmlBaseFile.DocumentElement;
            XmlNode rootNew = xmlNew.DocumentElement;

            XmlNode xn2 = root.SelectSingleNode("//Group[GUID='" + arg + "']").Clone();
            XmlNode xn3 = rootNew.SelectSingleNode("//ModOp");

            
            // ImportNode is needed because the cloned Group still belongs to the source document.
            xn2 = xmlNew.ImportNode(xn2, true);

            xn3.AppendChild(xn2);

            xmlNew.Save("__TEST.xml");

            System.Environment.Exit(1);

        }

        /// <summary>
        /// Prints the full usage text and exits with code 1; nothing after the call runs.
        /// </summary>
        private void LongHelp()
        {
            Console.WriteLine("");
            Console.WriteLine("+-------------------------------------------------------------------------+");
            Console.WriteLine("|      AssetFix is part of the ModTool Collection (c) 2022 Lornetec     |");
            Console.WriteLine("+-------------------------------------------------------------------------+");
            Console.WriteLine("");
            Console.WriteLine("Syntax:");
            Console.WriteLine("AssetFix <asset.xml> <result.xml> <lang> [-c] [-y]");
            Console.WriteLine("");
            Console.WriteLine("<source>    path to Anno 1800 game (mandatory)");
            Console.WriteLine("<out>       output folder (mandatory)");
            Console.WriteLine("<lang>      language to use (mandatory)");
            Console.WriteLine("[-c]        create commented GUIDs");
            Console.WriteLine("[-y]        overwrite out folder");
            Console.WriteLine("");
            Console.WriteLine("Languages can be: english, french, german, italian, polish, spanish");
            Console.WriteLine("");
            Console.WriteLine("");
            System.Environment.Exit(1);
        }


        /// <summary>
        /// Either "none" or a texts_&lt;lang&gt;.xml file name looked up under src_folder.
        /// </summary>
        public static string modtool_language;
        /*
        * use fixing method, when template of a mod is changed
        */
        static void Main(string[] args)
        {
            // The argument checks run in order, and the first match wins. Every mode except the
            // default one ends in Environment.Exit, so it never reaches the asset-fix code below.
            // "-x" is tested on args[0], while the world map modes test args[1] and use args[0] as
            // the mod root. For example, "C:\mods -w 5000 100 200" calls fixWorldMap("5000",
            // "100", "200").
            AssetFix instance = new AssetFix();
            if (args.Length == 1 && args[0].Equals("-h"))
            {
                instance.LongHelp();
            }
            else if (args.Length == 2 && args[0].Equals("-x"))
            {
                instance.Extract(args[1]);
            }
            else if (args.Length == 5 && args[1].Equals("-w"))
            {
                // AnnoMods must be set before the call, because the world map methods build their
                // file path from it.
                AnnoMods = args[0];
                fixWorldMap(args[2], args[3], args[4]);
                System.Environment.Exit(1);
            }
            else if (args.Length == 2 && args[1].Equals("-s"))
            {
                AnnoMods = args[0];
                replaceSplines();
                System.Environment.Exit(1);
            }
            else if (args.Length == 3 && args[1].Equals("-l"))
            {
                AnnoMods = args[0];
                readSplines(args[2]);
                System.Environment.Exit(1);
            }
            else if (args.Length == 3 && args[1].Equals("-n"))
            {
                AnnoMods = args[0];
                countSplines(args[2]);
                System.Environment.Exit(1);
            }
            else if (args.Length == 3 && args[1].Equals("-d"))
            {
                AnnoMods = args[0];
                deleteWorldMap(args[2]);
                System.Environment.Exit(1);
            }
            else if (args.Length < 3)
            {
                // Fewer than three arguments that match no mode show the short help, which exits;
                // so args[2] below always exists.
                instance.ShortHelp();
            }


            // Asset-fix mode: args[0] is the partial asset, args[1] is the output file and args[2]
            // picks texts_<lang>.xml, or no texts with "none". "-c" may appear anywhere in args.
            modtool_language = args[2].Equals("none") ? "none" : "texts_" + args[2] + ".xml";
            modtool_comments = Enumerable.Contains(args, "-c");
            // This path is relative to the working directory, and ReadAllLines throws if the file
            // is missing.
            string templates = @"..\res\used_templates.txt";
            string xml = "<ModOps></ModOps>";
            assets.Load(new StringReader(xml));
            modtool_templates_list = File.ReadAllLines(templates);
            partialFile = args[0];
            targetFile = args[1];

            Console.WriteLine("");

            // With "none", translator stays empty, translate returns "" for every GUID, and
            // formatXML adds no comments, since its length check needs more than three characters.
            if (!modtool_language.Equals("none"))
            {
                ReadDictionary(modtool_language);
            }

            // Must be filled before formatXML, which uses these names to pick the elements that
            // get comments.
            prop_result = ReadProperties();





            // The DefaultValues section of this file supplies the missing child properties when
            // the canonical asset is built below.
            XmlDocument xmldPropertiesDefaultValues = new XmlDocument();
            xmldPropertiesDefaultValues.Load(src_folder + "properties.xml");
            XmlNode rootPropertiesDefaultValues = xmldPropertiesDefaultValues.DocumentElement;

            XmlDocument xmldTemplates = new XmlDocument();
            xmldTemplates.Load(src_folder + "templates.xml");
            XmlNode rootTemplates = xmldTemplates.DocumentElement;


            XmlDocument xmldCanonicalAsset = new XmlDocument();

            Console.WriteLine("Partial asset: " + partialFile);
            Console.WriteLine("Target asset: " + targetFile);

            /*
             * special fix to repair dependent files, when source file basic template is changed, not properties
             */
            if (modtool_fix)
            {
                // If the partial asset names a BaseAssetGUID, the first file in
                // ../EditorFiles/_tAll named "<guid> [*.xml" serves as the skeleton. The partial's
                // text values are laid onto it, and the result goes to targetFile. For example,
                // BaseAssetGUID 1234 matches a file named "1234 [Name].xml". With no BaseAssetGUID
                // or no matching file, nothing is written and partialFile is unchanged.
                Console.Write("fixing dependencies...");
                XmlDocument xmlPartial = new XmlDocument();
                XmlDocument xmlTargetBasic = new XmlDocument();

                xmlPartial.Load(partialFile);
                XmlNode guid = xmlPartial.DocumentElement.SelectSingleNode("//Asset/BaseAssetGUID");
                if (guid != null)
                {
                    string[] file = Directory.GetFiles(@"..\EditorFiles\_tAll", guid.InnerText + " [*.xml");
                    if (file.Length > 0)
                    {
                        string fileBase = file[0];
                        xmlTargetBasic.Load(fileBase);
                        FixFile(xmlTargetBasic, xmlPartial, targetFile);
                        Console.WriteLine("done.");
                        partialFile = targetFile;
                    }
                }
            }


            Console.WriteLine("Merging templates...");
            var xmlcCurrentFile = new XmlDocument();
            try
            {
                // Any load failure, whether the file is missing or the XML is malformed, ends the
                // run with exit code 1.
                xmlcCurrentFile.Load(partialFile);
            }
            catch
            {
                Console.WriteLine("Could not load " + partialFile);
                System.Environment.Exit(1);
            }
            Console.WriteLine("Loaded " + partialFile);

            string template = "";
            string guidid = "";
            try
            {
                // Both Asset/Template and Asset/Values/Standard/GUID must exist. A missing one
                // makes InnerText throw, which lands in the catch and exits with code 1.
                template = xmlcCurrentFile.DocumentElement.SelectSingleNode("//Asset/Template").InnerText;
                guidid = xmlcCurrentFile.DocumentElement.SelectSingleNode("//Asset/Values/Standard/GUID").InnerText;
            }
            catch
            {
                Console.WriteLine("Could not load " + partialFile);
                System.Environment.Exit(1);
            }


            // Templates outside fixlist skip the canonical rebuild, so formatXML works on whatever
            // targetFile already holds. If that file cannot be loaded, formatXML exits with code
            // 2.
            if (fixlist.Contains<string>(template))
            {
                xmldCanonicalAsset = new XmlDocument();
                // The skeleton is a Replace ModOp at path "/" carrying the asset's GUID and
                // Template with empty Values. The GUID and the template name are inserted straight
                // into the markup.
                string xmlstr = "<ModOps><ModOp GUID='" + guidid + "' Type='Replace' Path ='/'><Asset><Template>" + template + "</Template><Values></Values></Asset></ModOp></ModOps>";
                xmldCanonicalAsset.Load(new StringReader(xmlstr));
                XmlNode rootCanonicalAssetValues = xmldCanonicalAsset.DocumentElement.SelectSingleNode("//Asset/Values");

                // The document goes through its LINQ to XML form so that all nodes of the
                // template's Properties can be added in one call, and then comes back as an
                // XmlDocument.
                XDocument xcanonical = xmldCanonicalAsset.ToXDocument();



                // If templates.xml has no Template with this Name, xnn1 is null, and the next line
                // throws with no catch around it.
                string xpath = "//Template[Name='" + template + "']/Properties";
                XmlNode xnn1 = xmldTemplates.SelectSingleNode(xpath);
                XPathNavigator nav = xnn1.CreateNavigator();
                var xelement1 = XElement.Load(nav.ReadSubtree());


                var Values = xcanonical.Descendants("Values").FirstOrDefault();

                Values.Add(xelement1.Nodes());

                xmldCanonicalAsset = xcanonical.ToXmlDocument();


                // For each property group now in Values, the matching DefaultValues entry from
                // properties.xml adds every child the group does not yet have. For example, if the
                // group holds X and the defaults list X and Y, only Y is appended.
                foreach (XmlNode cloneNodes in xmldCanonicalAsset.DocumentElement.SelectSingleNode("//Asset/Values").ChildNodes)
                {
                    XmlDocument workingXML = new XmlDocument();
                    string fakeEntry = "<" + cloneNodes.Name + "></" + cloneNodes.Name + ">";
                    workingXML.Load(new StringReader(fakeEntry));
                    XmlNode workingTag = workingXML.DocumentElement;

                    XmlNode def = xmldPropertiesDefaultValues.SelectSingleNode("//DefaultValues/" + cloneNodes.Name);
                    if (def != null)
                    {
                        foreach (XmlNode y in def.ChildNodes)
                        {
                            if (cloneNodes.SelectSingleNode(y.Name) == null)
                            {
                                // The default children are imported twice, first into a scratch
                                // document and then into the canonical one, because a node can
                                // only be appended inside the document that owns it.
                                workingTag.AppendChild(workingXML.ImportNode(y, true));
                            }
                        }
                        foreach (XmlNode z in workingTag.ChildNodes)
                        {
                            cloneNodes.AppendChild(xmldCanonicalAsset.ImportNode(z, true));
                        }
                    }

                }

                // The partial's text values are laid over the filled canonical asset, and the
                // result is saved as targetFile.
                FixFile(xmldCanonicalAsset, xmlcCurrentFile, targetFile);
                
            }

            // Formatting runs in every asset-fix path, whether or not the canonical rebuild took
            // place.
            formatXML(targetFile);

            // Exit code 0 marks success; the other modes and the error paths exit with 1 or 2.
            System.Environment.Exit(0);
        }



        /*
        * clone basic template and keep the data (actual faster than DocumentMerge)
        */
        private static void FixFile(XmlDocument xmlBaseFile, XmlDocument xmlFixFile, string xmlTarget, string rootdir = "//ModOps/ModOp")
        {
            // Rebuilds xmlBaseFile from the fix file's values in three steps. It lists a path for
            // every text-bearing element under the fix file's Asset, creates any element of such a
            // path that the base lacks, and then replaces the base element with a new one holding
            // the fix file's text. Afterwards it strips the VectorElement children of Item nodes,
            // copies Standard/GUID into a GUID attribute on ModOp, and saves to xmlTarget.
            XmlNode xmlbRoot = xmlBaseFile.DocumentElement;

            XmlNode xmlfRoot = xmlFixFile.DocumentElement;

            XmlNode xmlfRootAsset = xmlfRoot.SelectSingleNode("//Asset");

            string xmlfullpath = "";
            // fullpath is a shared static buffer that findAllNodes only appends to, so it has to
            // be cleared before each walk.
            fullpath = "";
            findAllNodes(xmlfRootAsset, xmlfullpath);
            // The split uses each NewLine character separately. With "\r\n" that yields an empty
            // string between every pair of lines, which is why empty entries are skipped below.
            string[] xmlpath = fullpath.Split(Environment.NewLine.ToCharArray());

            XmlNode xmlfroot = xmlfRoot.SelectSingleNode("//ModOps/ModOp");
            XmlNode xmlbroot = xmlbRoot.SelectSingleNode("//ModOps/ModOp");

            string node;

            //new nodes > compare to basic
            foreach (string xp in xmlpath)
            {

                // BaseAssetGUID is never copied from the fix file into the base.
                if (xp.Length != 0 && !xp.Contains("BaseAssetGUID")) {
                    
                    //if this part of the asset does not exists in the basic > create
                    if (xmlbroot.SelectSingleNode(xp) == null)
                    {

                        //build branch 
                        string[] splitpath = xp.Split('/');
                        // Walks the path one segment at a time. A missing segment is created using
                        // only its name, with any "[n]" index cut off, and the walk moves to the
                        // last child of that name, which is the new one. For example,
                        // "Asset/Values/Cost/Costs/Item[2]/Amount", against a base holding one
                        // Item, appends a second Item and then an Amount inside it.
                        XmlNode xmlbtemp = xmlbroot;
                        XmlNode xmlbtemp2 = xmlbroot;
                        node = "";
                        for (int i = 0; i < splitpath.Length; i++)
                        {
                            if (splitpath[i].Length > 0)
                            {
                                try
                                {
                                    // An invalid XPath segment throws here. The catch only prints
                                    // it, and xmlbtemp2 keeps the node it held before.
                                    xmlbtemp2 = xmlbtemp.SelectSingleNode(splitpath[i]);
                                }
                                catch{
                                    Console.WriteLine(splitpath[i] + "  " + xmlTarget);
                                }
                                if (xmlbtemp2 == null)
                                {
                                    //add missing path nodes
                                    string[] branch = splitpath[i].Split('[');
                                    XmlNode xmlnewtemp = xmlBaseFile.CreateElement(branch[0]);
                                    xmlbtemp.AppendChild(xmlnewtemp);
                                    try
                                    {
                                        xmlbtemp2 = xmlbtemp.SelectSingleNode(branch[0] + "[last()]");
                                    }
                                    catch
                                    {
                                        Console.WriteLine(branch[0] + "[last()]");
                                    }
                                }
                                xmlbtemp = xmlbtemp2;
                                node = node + splitpath[i];
                                if (i < splitpath.Length - 2)
                                {
                                    node = node + "/";
                                }
                            }

                        }
                        
                    }


                    try
                    {
                        // Finds the parent of the leaf and builds its relative XPath in node. For
                        // example, "Asset/Values/Standard/GUID" has four segments; the loop stops
                        // before the last one, and node becomes "Asset/Values/Standard".
                        string[] splitpath = xp.Split('/');
                        node = "";
                        XmlNode xmlbtemp = xmlbroot;
                        XmlNode xmlbtemp2 = xmlbroot;
                        for (int i = 0; i < splitpath.Length - 1; i++)
                        {
                            if (splitpath[i].Length > 0)
                            {
                                xmlbtemp2 = xmlbtemp.SelectSingleNode(splitpath[i]);
                                if (xmlbtemp2 != null)
                                {
                                    xmlbtemp = xmlbtemp2;
                                }
                                node = node + splitpath[i];
                                if (i < splitpath.Length - 2)
                                {
                                    node = node + "/";
                                }
                            }
                        }
                        XmlNode xmlfrootNode = xmlfroot.SelectSingleNode(xp);
                        // A fresh element holding only the fix file's text replaces the base
                        // element, so any attributes or child elements of the old node are
                        // dropped.
                        XmlNode xmlbNewNode = xmlBaseFile.CreateElement(xmlfrootNode.Name);
                        xmlbNewNode.InnerText = xmlfrootNode.InnerText;
                        XmlNode xnp = xmlbroot.SelectSingleNode(node);
                        XmlNode xnp2 = xnp.SelectSingleNode(splitpath[splitpath.Length - 1]);
                        // Any failure in this block is swallowed by the empty catch, such as a
                        // path that selects nothing or a missing parent, and that value is simply
                        // not copied.
                        xnp.ReplaceChild(xmlbNewNode, xnp2);
                        
                    }
                    catch
                    {
                        //nothing

                    }

                }

            }



            //remove Value nodes if canonical set is filled   
            XmlNode fixVect = xmlBaseFile.DocumentElement.SelectSingleNode("//ModOps/ModOp");
            // The XPath starts with //, so VectorElement children of Item nodes are removed
            // anywhere in the document.
            XmlNodeList vectNodes = fixVect.SelectNodes("//Item/VectorElement");
            foreach (XmlNode xn in vectNodes)
            {
                xn.ParentNode.RemoveChild(xn);
            }

            // Standard/GUID must exist, or InnerText throws with no catch. SetNamedItem replaces
            // any GUID attribute that ModOp already has.
            string guid = fixVect.SelectSingleNode("//Standard/GUID").InnerText;
            XmlAttribute attrGuid = xmlBaseFile.CreateAttribute("GUID");
            attrGuid.Value = guid;
            fixVect = xmlBaseFile.DocumentElement.SelectSingleNode("//ModOps/ModOp");
            fixVect.Attributes.SetNamedItem(attrGuid);

            // The target file is overwritten.
            xmlBaseFile.Save(xmlTarget);
        }

        /*
        * language loader available in GUI and as console paramter
        */
        public static List<string> prop_result;
        /// <summary>
        /// Reads the file named by modtool_language from src_folder. Each Texts/Text entry needs
        /// GUID and Text children, or SelectSingleNode returns null and InnerText throws. The
        /// return value is always 1.
        /// </summary>
        private static int ReadDictionary(string language)
        {
            Console.Write("reading language file...");

            XmlDocument xmlTexts = new XmlDocument();
            xmlTexts.Load(src_folder + modtool_language);
            foreach (XmlNode textNode in xmlTexts.DocumentElement.SelectNodes("//Texts/Text"))
            {
                translator.Add(textNode.SelectSingleNode("GUID").InnerText, textNode.SelectSingleNode("Text").InnerText);
            }
            Console.WriteLine("done.");
            return 1;
        }

        /// <summary>
        /// Unknown GUIDs map to "", which formatXML's length check then skips.
        /// </summary>
        private static string translate(string guid)
        {
            if (translator.ContainsKey(guid))
            {
                return translator[guid];
            }
            return "";
        }

        private static string fullpath = "";

        /// <summary>
        /// Appends one line to fullpath for every element that holds text, giving an XPath relative
        /// to ModOp, for example "Asset/Values/Standard/GUID". The nth same-named sibling gets
        /// "[n]", for example "Item[2]/Amount". When the indexed node is itself the leaf, its line
        /// ends in "[n]", for example "Tag[2]".
        /// </summary>
        public static void findAllNodes(XmlNode node, string xmlfullpath)
        {
            // Selects every sibling with the same name, this node included. When a parent has two
            // Item children, each of the two calls walks both Items, so their lines go into
            // fullpath twice, and FixFile writes the same values twice.
            XmlNodeList nodelist = node.ParentNode.SelectNodes(node.Name);

            // Elements without a text child add no line, so empty elements in the partial are
            // never copied by FixFile.
            xmlfullpath = xmlfullpath + node.Name;
            int nodecount = 0;
            foreach (XmlNode currentNode in nodelist)
            {
                nodecount++;

                foreach (XmlNode cn2 in currentNode.ChildNodes)
                {
                    if (cn2.Name == "#text")
                    {
                        // The first sibling stays unindexed; for SelectSingleNode that path still
                        // picks the first match, so it lines up with "[1]".
                        if (nodecount > 1)
                        {
                            fullpath = fullpath + xmlfullpath + "[" + nodecount.ToString() + "]" + Environment.NewLine;
                        }
                        else
                        {
                            fullpath = fullpath + xmlfullpath + Environment.NewLine;
                        }

                    }
                    else if (cn2.NodeType == XmlNodeType.Element)
                    {
                        if (nodecount > 1)
                        {
                            findAllNodes(cn2, xmlfullpath + "[" + nodecount.ToString() + "]/");
                        }
                        else
                        {
                            findAllNodes(cn2, xmlfullpath + "/");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Post-processes the saved asset in place. It removes every VectorElement, optionally adds
        /// name comments after value elements, and adds an Ingredient to each of the first six cost
        /// items that lack one. A file that cannot be loaded ends the process with exit code 2.
        /// </summary>
        public static int formatXML(string file)
        {
            // Two lists of six GUID strings; the region check below picks one, and Cost item n
            // takes entry n - 1.
            string[] supply1800 = { "1010017", "114356", "114402", "1010207", "1010218", "1010196" };
            string[] supply1701 = { "1010017", "1010196", "1010205", "1010218", "1010207", "1010202" };

            XmlDocument xmlTargetFile = new XmlDocument();

            Console.Write("formatting assets...");

            try
            {
                xmlTargetFile.Load(file);
            }
            catch
            {
                Console.WriteLine("Fixer error " + file);
                System.Environment.Exit(2);
            }

            XmlNode rootTargetFile = xmlTargetFile.DocumentElement;
            //no templates, no vectorelements
            XmlNodeList removevector = rootTargetFile.SelectNodes("//VectorElement");
            foreach (XmlNode n in removevector)
            {
                n.ParentNode.RemoveChild(n);
            }


            //add comments and names
            if (modtool_comments == true)
            {
                XmlNodeList aNodes = rootTargetFile.SelectNodes("//*");
                XmlNode newElem = null;

                foreach (XmlNode aN in aNodes)
                {
                    // Only elements named in prop_result qualify, and only when their content has
                    // no child markup, so the text is a single value that can be looked up as a
                    // GUID.
                    if (prop_result.Contains(aN.Name) && !aN.InnerXml.Contains("<"))
                    {
                            string compareasset = translate(aN.InnerText);
                            // Text of three characters or fewer, including the "" for an unknown
                            // GUID, gets no comment.
                            if (compareasset.Length > 3)
                            {
                                foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                                {
                                    compareasset = compareasset.Replace(c, '_');
                                }
                                // Removes each run of characters outside U+0020 to U+00FF, so the
                                // comment keeps only Latin-1 text.
                                compareasset = Regex.Replace(compareasset, @"[^\u0020-\u00ff]+","");
                                compareasset = compareasset.Replace("<", string.Empty);
                                compareasset = compareasset.Replace(">", string.Empty);
                                compareasset = compareasset.Replace("!", string.Empty);
                                // XML comment text may not contain "--", so each pair is collapsed
                                // until none is left. For example, "Iron---Mine" becomes
                                // "Iron-Mine".
                                while (compareasset.Contains("--"))
                                {
                                    compareasset = compareasset.Replace("--", "-");
                                }
                                
                                if (compareasset.Length > 128)
                                {
                                    // Longer names are cut to 128 characters and end in "...". The
                                    // spaces around the text also keep a trailing hyphen away from
                                    // the closing comment marker.
                                    compareasset = " " + compareasset.Substring(0, Math.Min(compareasset.Length, 128)) + "... ";
                                }
                                else
                                {
                                    compareasset = " " + compareasset + " ";
                                }

                                try
                                {
                                    newElem = xmlTargetFile.CreateComment(compareasset);
                                }
                                catch
                                {
                                    Console.WriteLine(compareasset);
                                }

                                if (aN.ParentNode != null)
                                {
                                    try
                                    {
                                        // The comment goes right after its element, not inside it,
                                        // so the element's value is unchanged.
                                        aN.ParentNode.InsertAfter(newElem, aN);
                                    }
                                    catch
                                    {
                                        Console.WriteLine(compareasset);
                                    }
                                }
                             }
                        }


                }

            }

            // Some assets have no Building/AssociatedRegions. theReg is then null, InnerText
            // throws inside the try below, and the catch falls back to supply1701.
            XmlNode theReg = rootTargetFile.SelectSingleNode("//Building/AssociatedRegions");
            // Asset/Template must exist here, or InnerText throws with no catch.
            string xmlAssetTemplate = rootTargetFile.SelectSingleNode("//Asset/Template").InnerText;

            //add an Ingredient to each of the first six Cost items
            for (int i = 1; i <= 6; i++)
            {
                // XPath indices are 1-based, so i runs from 1 to 6 and selects the first six Items
                // in the first Costs list.
                XmlNode costItem = rootTargetFile.SelectSingleNode("//Cost/Costs/Item[" + i + "]");
                if (costItem != null)
                {
                    XmlNode VecEl = costItem.SelectSingleNode("VectorElement");
                    if (VecEl != null)
                    {
                        costItem.RemoveChild(VecEl);
                    }

                    XmlNode xmlIngredientElement = xmlTargetFile.CreateElement("Ingredient");
                    //City
                    try {
                        if (theReg.InnerText.Contains("Africa"))
                        {
                            // Regions containing "Africa" take supply1800; any other region text
                            // takes supply1701. For example, Item[3] outside that region gets
                            // "1010205".
                            xmlIngredientElement.InnerText = supply1800[i - 1];
                        }
                        else
                            xmlIngredientElement.InnerText = supply1701[i - 1];
                    }
                    catch
                    {
                        xmlIngredientElement.InnerText = supply1701[i - 1];
                    }

                    // An Item that already has an Ingredient keeps it; the created element is only
                    // attached when none is present.
                    if (costItem.SelectSingleNode("Ingredient") == null)
                    {
                        costItem.AppendChild(xmlIngredientElement);
                    }
                }

            }
            xmlTargetFile.Save(file);

            Console.WriteLine("done.");
            return 0;
        }





        /*
        * from method GetProperties, but single file instead XML-Folder
        */
        private static List<string> ReadProperties()
        {
            string source = src_folder + "properties.xml";
            XmlDocument xmlDefaultProperties = new XmlDocument();
            xmlDefaultProperties.Load(source);

            XmlNodeList propertyNodes = xmlDefaultProperties.DocumentElement.SelectNodes("//*");
            List<string> splitprop = new List<string>();

            Console.Write("reading properties file...");
            foreach (XmlNode propertyNode in propertyNodes) 
                {
                    if (propertyNode.InnerText.Equals("0"))
                    {
                        splitprop.Add(propertyNode.Name);
                    }
                }

            Console.WriteLine("done.");
            return splitprop;
        }

    }

}
