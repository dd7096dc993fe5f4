/*
 * Builds cache text files and a merged XML asset collection for an asset editor from game and mod
 * asset XML. Main parses its arguments and loads the template groups and base language texts. It
 * then passes each asset document from the editor folder and the mod folders through integrate,
 * which fills the shared static lists and dictionaries and, for mod-tool assets, writes one XML
 * file per asset under EditorFiles. CreateCollection merges the _tAll folder into collection.xml,
 * cleanLanguage filters the base texts against that file, and saveCache writes every list under
 * ..\Temp. All state lives in static fields, so the call order matters: texts must be in
 * globalLang before integrate names files, and collection.xml must exist before cleanLanguage
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;

namespace CreateCache
{
	class CreateCache
	{
		/// <summary>
		/// GUIDs read from unsupported.guid by initTemplates, one per line; integrate keeps assets
		/// with these GUIDs out of the input and output dictionaries. The field is null until
		/// initTemplates runs.
		/// </summary>
		public static List<String> unsupported;
		/// <summary>
		/// Accumulator shared with findAllNodes: FixFile clears it, findAllNodes appends one node
		/// path per line, and FixFile then splits it back into lines.
		/// </summary>
		static string fullpath;
		/// <summary>
		/// Set for each mod folder by addExternalMods from modinfo.json, and read by integrate as
		/// the default author when the asset XML carries no author comment.
		/// </summary>
		public static string this_author = "";
		/// <summary>
		/// Set by the -f switch; CopyAll passes it as the overwrite flag, so existing files in the
		/// target are replaced instead of kept.
		/// </summary>
		public static bool force_model_copy = false;
		/// <summary>
		/// Progress denominator in the status messages from addExternalMods; Main sets it to the
		/// number of subfolders in the game mods folder plus ..\new_mods.
		/// </summary>
		public static int g_tasks = 0;

		/// <summary>
		/// Both defaults are replaced by args[0] and args[1] before any file that depends on them
		/// is read.
		/// </summary>
		public static string g_lang = "english";
		public static string g_anno = @"D:\Games\Anno 1800";

		/// <summary>
		/// Text GUID to display text. Later entries overwrite earlier ones, so mod texts loaded
		/// after the base texts take precedence.
		/// </summary>
		public static Dictionary<String,String> globalLang = new Dictionary<String, String>();

		/// <summary>
		/// Keyed by factory GUID; the value is the factory's input product GUIDs joined with ';'
		/// and without repeats.
		/// </summary>
		public static Dictionary<String,String> inCacheDict = new Dictionary<string, string>();
		/// <summary>
		/// Keyed the other way round from inCacheDict: product GUID to the ';'-joined GUIDs of the
		/// factories that output it.
		/// </summary>
		public static Dictionary<String, String> outCacheDict = new Dictionary<string, string>();


		/// <summary>
		/// Filled by cleanLanguage from collection.xml: this list holds GUID-&gt;display name, and
		/// modelsCFGCache holds GUID-&gt;model file name.
		/// </summary>
		public static List<String> modelsCache = new List<string>();
		public static List<String> modelsCFGCache = new List<string>();

		public static List<String> skinsCache = new List<string>();
		/// <summary>
		/// Built from the two dictionaries in saveCache; each entry yields one raw line and one
		/// translated line.
		/// </summary>
		public static List<String> inCache = new List<string>();
		public static List<String> outCache = new List<string>();
		public static List<String> regionsCache = new List<string>();
		/// <summary>
		/// Holds a "guid-&gt;text" line for every base-language text. cleanLanguage replaces it
		/// with only the lines whose GUID is referenced.
		/// </summary>
		public static List<String> textOriginalCache = new List<string>();
		
		/// <summary>
		/// Collects texts from mods and skins, then the filtered base texts, and is written to
		/// texts_&lt;lang&gt;.cache.
		/// </summary>
		public static List<String> textCache = new List<string>();
		public static List<String> iconCache = new List<string>();
		public static List<String> guidsCache = new List<string>();
		public static List<String> modsModToolCache= new List<string>();
		public static List<String> modsActiveCache = new List<string>();
		public static List<String> modsProdChains = new List<string>();
		public static List<String> ProductIDs = new List<string>();
		public static List<String> FreeAreaTypes = new List<string>();
		public static List<String> FarmIDs = new List<string>();
		public static List<String> FactoryIDs = new List<string>();
		public static List<String> ItemIDs = new List<string>();
		public static List<String> ShipIDs = new List<string>();
		public static List<String> PublicIDs = new List<string>();

		public static List<String> rarity = new List<string>();


		/// <summary>
		/// The template group lists are filled from templateGroups.xml. integrate tests them in a
		/// fixed order to pick the output folder, so a template listed in two groups goes to the
		/// first group tested.
		/// </summary>
		public static List<String> templatesProduct = new List<string>();
		public static List<String> templatesFarm = new List<string>();
		public static List<String> templatesFactory = new List<string>();
		public static List<String> templatesItem = new List<string>();
		public static List<String> templatesVehicle = new List<string>();
		public static List<String> templatesPublic = new List<string>();
		public static List<String> templatesSkin = new List<string>();


		/// <summary>
		/// Returns an empty string for an unknown GUID, so callers can concatenate the result
		/// without a null check.
		/// </summary>
		static string translate(string guid)
		{
			if (globalLang.ContainsKey(guid))
			{
				return globalLang[guid];
			}
			return "";
		}

		/// <summary>
		/// Turns both dictionaries into lines, then writes or appends every cache list. Each entry
		/// gives a raw "key-&gt;value" line and a readable German line that translates only the
		/// first two ids. For example, value "100;200" gives "&lt;name100&gt;; &lt;name200&gt;". A
		/// value with one id throws on s[1] once ss already holds "&lt;name100&gt;; ", and the
		/// catch leaves the line ending in "; ".
		/// </summary>
		static void saveCache(int append = 0)
		{
			foreach (KeyValuePair<String,String> entry in inCacheDict)
			{
				inCache.Add(entry.Key+"->"+entry.Value);
				string[] s = entry.Value.Split(';');
				string ss = "";
				try
				{


					ss += translate(s[0]);
					ss += "; ";
					ss += translate(s[1]);
				}
				catch { }
				inCache.Add(translate(entry.Key)+" braucht "+ss);
			}

			foreach (KeyValuePair<String,String> entry in outCacheDict)
			{
				outCache.Add(entry.Key + "->"+entry.Value);
				
				string[] s = entry.Value.Split(';');
				string ss = "";
				try
				{


					ss += translate(s[0]);
					ss += "; ";
					ss += translate(s[1]);
				}
				catch { }
				outCache.Add(translate(entry.Key) + " wird produziert von  " + ss);

			}

			// Zero rewrites each file. Any other value appends to it, which Main uses for the -m
			// run so that earlier cache files are extended.
			if (append == 0)
			{
				File.WriteAllLines(@"..\Temp\texts_"+g_lang+".cache", textCache.ToArray());
				File.WriteAllLines(@"..\Temp\texts_original.cache", textOriginalCache.ToArray());

				File.WriteAllLines(@"..\Temp\regions.cache", regionsCache.ToArray());
				File.WriteAllLines(@"..\Temp\skins.cache", skinsCache.ToArray());
				File.WriteAllLines(@"..\Temp\icons.cache", iconCache.ToArray());
				File.WriteAllLines(@"..\Temp\guids.cache", guidsCache.ToArray());
				File.WriteAllLines(@"..\Temp\inputs.cache", inCache.ToArray());
				File.WriteAllLines(@"..\Temp\outputs.cache", outCache.ToArray());
				File.WriteAllLines(@"..\Temp\rarity.cache", rarity.ToArray());
				File.WriteAllLines(@"..\Temp\models.cache", modelsCache.ToArray());
				File.WriteAllLines(@"..\Temp\modelsCFG.cache", modelsCFGCache.ToArray());
				

			}
			else
			{
				File.AppendAllLines(@"..\Temp\texts_"+g_lang+".cache", textCache.ToArray());
				File.AppendAllLines(@"..\Temp\texts_original.cache",  textOriginalCache.ToArray());

				File.AppendAllLines(@"..\Temp\regions.cache", regionsCache.ToArray());
				File.AppendAllLines(@"..\Temp\skins.cache", skinsCache.ToArray());
				File.AppendAllLines(@"..\Temp\icons.cache", iconCache.ToArray());
				File.AppendAllLines(@"..\Temp\guids.cache", guidsCache.ToArray());
				File.AppendAllLines(@"..\Temp\inputs.cache", inCache.ToArray());
				File.AppendAllLines(@"..\Temp\outputs.cache", outCache.ToArray());
				File.AppendAllLines(@"..\Temp\rarity.cache", rarity.ToArray());
				File.AppendAllLines(@"..\Temp\models.cache", modelsCache.ToArray());
				File.AppendAllLines(@"..\Temp\modelsCFG.cache", modelsCFGCache.ToArray());
				
			}

		}



		static void initTemplates()
		{
			XmlDocument document = new XmlDocument();
			// Both resource paths are relative to the working directory, so the tool must be
			// started from a folder whose parent holds res.
			unsupported = new List<string>( File.ReadAllLines(@"..\res\unsupported.guid"));
			document.Load(@"..\res\templateGroups.xml");

			// Each group lists its template names as the inner text of Item elements.
			foreach (XmlNode xN in document.DocumentElement.SelectNodes("/Templates/Product/Item" ))
			{
				templatesProduct.Add(xN.InnerText);
			}
			foreach (XmlNode xN in document.DocumentElement.SelectNodes("/Templates/Farm/Item"))
			{
				templatesFarm.Add(xN.InnerText);
			}
			foreach (XmlNode xN in document.DocumentElement.SelectNodes("/Templates/Factory/Item"))
			{
				templatesFactory.Add(xN.InnerText);
			}
			foreach (XmlNode xN in document.DocumentElement.SelectNodes("/Templates/Item/Item"))
			{
				templatesItem.Add(xN.InnerText);
			}
			foreach (XmlNode xN in document.DocumentElement.SelectNodes("/Templates/Vehicle/Item"))
			{
				templatesVehicle.Add(xN.InnerText);
			}
			foreach (XmlNode xN in document.DocumentElement.SelectNodes("/Templates/Public/Item"))
			{
				templatesPublic.Add(xN.InnerText);
			}
			foreach (XmlNode xN in document.DocumentElement.SelectNodes("/Templates/Skin/Item"))
			{
				templatesSkin.Add(xN.InnerText);
			}


		}

		/// <summary>
		/// Loads the base language file, strips &lt;br/&gt; and &lt;br&gt; tags from each text, and
		/// records each text both as an original line and in globalLang. A status line goes out
		/// every 100 nodes: with 250 texts, at 0, 100 and 200, then a final 250;250.
		/// </summary>
		static void integrateAnnoLang()
		{
			XmlDocument document = new XmlDocument();
			document.Load(@"..\source_xml\texts_" + g_lang+".xml");

			XmlElement root = document.DocumentElement;

			string guid = "";
			string text = "";

			XmlNodeList l = root.SelectNodes("//Texts/Text");
			int i = 0;
			foreach (XmlNode node in l)
			{
				if (i % 100 == 0)
				{
					statusOut("|Reading text objects...;" + i.ToString() + ";" + l.Count.ToString());
				}
				guid = node.SelectSingleNode("GUID").InnerText;
				i++;

				text = node.SelectSingleNode("Text").InnerText.Replace("<br/>", "").Replace("<br>", "");
				textOriginalCache.Add(guid + "->" + text);
				globalLang[guid] = text;
			}
			statusOut("|Reading text objects...;" + l.Count.ToString() + ";" + l.Count.ToString());
		}
				
		/// <summary>
		/// The switches -c and -io only rebuild the collection and exit. The -m:&lt;folder&gt;
		/// switch integrates a single mod folder. Otherwise the first two arguments give the
		/// language and the game folder, and a full rebuild runs.
		/// </summary>
		static void Main(string[] args)
		{
			

			Console.WriteLine("");
			Console.WriteLine("-----------------------------------");
			Console.WriteLine("CreateCache 1.0, 2022 by Lornetec");
			Console.WriteLine("-----------------------------------");
			Console.WriteLine("");

			string new_mods;
			try
			{
				// First throws when no argument contains "-m:", and the catch turns that into an
				// empty path. Remove(0, 3) drops the first three characters, so "-m:C:\mods" gives
				// "C:\mods".
				new_mods = args.First(param => param.Contains("-m:")).Remove(0, 3);
			}
			catch
			{
				new_mods = "";
			}

			// This is checked before any copying happens, so the overwrite flag is in place for
			// every CopyAll call of this run.
			if (args.Contains("-f"))
			{
				Console.WriteLine("forcing model-copy...");
				force_model_copy = true;
			}



			// These run before initTemplates and before the argument count check, so a collection
			// rebuild needs neither a language nor a game path.
			if (args.Contains("-c"))
			{
				Console.WriteLine("creating collection...");
				CreateCollection(false);
				Environment.Exit(1);
			}

			if (args.Contains("-io"))
			{
				Console.WriteLine("creating collection...");
				CreateCollection(false);
				Environment.Exit(1);
			}


	


			// Runs before the syntax check, so the res files are read even when only the usage
			// text is printed.
			initTemplates();

			if (args.Length<2)
			{
				Console.WriteLine("Syntax:");
				Console.WriteLine("CreateCache <lang> <Anno-Path> [-c]");
				Console.WriteLine("-c: create collection ONLY.");
				Console.WriteLine("");
				Environment.Exit(1);
			}


			g_lang = args[0];


			g_anno = args[1];

			// Directory.Exists is false for the empty path, so this branch runs only with a valid
			// -m switch. The base language is not loaded here and cleanLanguage is skipped, so
			// only that folder's mod texts resolve, and the cache files are appended to, not
			// rewritten.
			if (Directory.Exists(new_mods))
			{
				Console.WriteLine("mods in NEW_MODS...");
				addExternalMods(new_mods, "ModTool: ");
				saveCache(1);
				Console.WriteLine("creating collection...");

				CreateCollection(true);
				Console.WriteLine("done!");
				Environment.Exit(1);
			}




			Console.WriteLine("creating cache files...");


		
			DirectoryInfo dAnno = new DirectoryInfo(g_anno + @"\mods");
			DirectoryInfo dTemp = new DirectoryInfo(@"..\new_mods");

			// The count covers the game mods folder and ..\new_mods only. Each addExternalMods
			// call restarts its own counter, so the progress numerator starts again at 0 for every
			// folder.
			g_tasks = Directory.GetDirectories( g_anno + @"\mods").Length +Directory.GetDirectories(@"..\new_mods").Length;

			Console.WriteLine("creating language...");
			// Base texts are loaded before any mod, so mod texts read later overwrite the same
			// GUIDs in globalLang.
			integrateAnnoLang();

			Console.WriteLine("mods in NEW_MODS...");

			try
			{
			
				// Re-reads the editor's own _tAll files with isModTool false, which fills the
				// caches without writing files again. Any failure is swallowed.
				addInternalMods();
			}
			catch { }
			try
			{

				// Both folders share one try, so an exception while reading ..\Temp also skips
				// ..\new_mods.
				addExternalMods(@"..\Temp", "ModTool: ");
				addExternalMods(@"..\new_mods", "ModTool: ");
			}
			catch { }
			Console.WriteLine("mods in ANNO 1800...");
			addExternalMods(g_anno + @"\mods", "Anno 1800: ");

			Console.WriteLine("original assets...");

			Console.WriteLine("saving files...");

			Console.WriteLine("creating collection...");
			// Runs after all integration so that the collection includes the files just written.
			// cleanLanguage reads collection.xml, so it must follow, and saveCache goes last
			// because it writes the lists that cleanLanguage fills.
			CreateCollection(true);

			cleanLanguage();

			saveCache(0);

			statusOut("|OK;100;100");
			Console.WriteLine("done!");
		}


		/// <summary>
		/// Walks the node and every sibling with the same name, numbering them from 1. A text child
		/// ends a path and adds it to fullpath; an element child recurses with the path extended.
		/// For example, Asset/Values/Standard/GUID holding text adds "Asset/Values/Standard/GUID",
		/// and text under a second Item adds a path ending "Item[2]/".
		/// </summary>
		public static void findAllNodes(XmlNode node, string xmlfullpath)
		{
			XmlNodeList nodelist = node.ParentNode.SelectNodes(node.Name);
			xmlfullpath += node.Name;
			int nodenumber = 0;

			foreach (XmlNode n in nodelist)
			{
				nodenumber++;

				foreach (XmlNode child in n.ChildNodes)
				{
					if (child.Name.Equals("#text"))
					{
						if (nodenumber > 1)
						{
							fullpath += xmlfullpath + "[" + nodenumber + "]/" + Environment.NewLine;
						}
						else
						{
							fullpath += xmlfullpath + Environment.NewLine;
						}

					}
					else if (nodenumber > 1)
					{



						findAllNodes(child, xmlfullpath + "[" + nodenumber + "]/");

					}
					else
					{

						findAllNodes(child, xmlfullpath + "/");
					}
				}
			}

		}



		/// <summary>
		/// We need this to fix the Files-Version (which contains fewer values)
		/// for the Editor.
		/// In the Editor, Asset values without content are not shown, inifinte
		/// repetition of modifiers seemingly not allowed either!
		/// 
		/// This code is necessary to fix it
		/// </summary>
		static void FixFile(XmlDocument xmlBaseFile, XmlDocument xmlFixFile, string xmlTarget, string rootdir = "//ModOps/ModOp")
		{
			// The base file is the full reference asset and the fix file holds the reduced asset.
			// Every leaf path of the reduced asset is copied onto the reference under its first
			// ModOp.
			XmlNode rootBaseFile = xmlBaseFile.DocumentElement;
			XmlNode rootFixFile = xmlFixFile.DocumentElement;


			XmlNode ModOpNodeBaseFile = rootBaseFile.SelectSingleNode("//ModOps/ModOp");

			XmlNode AssetNodeFixFile = rootFixFile.SelectSingleNode("//Asset");

			string xmlfilepath = "";
			fullpath = "";
			findAllNodes(AssetNodeFixFile, xmlfilepath);
			// Splitting on both characters of a two-character newline leaves empty strings between
			// lines, and the Length check below skips them.
			string[] lines = fullpath.Split(Environment.NewLine.ToCharArray());


			XmlNode ModOpNodeFixFile = rootFixFile.SelectSingleNode("//ModOps/ModOp");
			XmlNode newTopNodeBaseFile = ModOpNodeBaseFile;

			foreach (string line in lines)
			{
				// BaseAssetGUID paths are skipped, so the reference keeps its own value.
				if (line.Length > 0 && !line.Contains("BaseAssetGUID"))
				{
					//Replace in Base file at proper position 

					XmlNode newTopNodeFixFile = ModOpNodeFixFile.SelectSingleNode(line);
					string[] nodes;
					string val;

					// Builds the missing elements along the path one step at a time. For an
					// indexed step such as Item[2], only "Item" is created, and the newest one is
					// selected with [last()] to become the next parent.
					if (newTopNodeBaseFile.SelectSingleNode(line) == null)
					{
						nodes = line.Split('/');
						XmlNode parent = newTopNodeBaseFile;
						XmlNode current = newTopNodeBaseFile;


						for (int i = 0; i < nodes.Length; i++)
						{

							if (nodes[i].Length != 0)
							{
								try
								{
									current = parent.SelectSingleNode(nodes[i]);
								}
								catch
								{
									Console.WriteLine(nodes[i] + "  " + xmlTarget);
								}

								if (current == null)
								{
									string[] split = nodes[i].Split('[');

									XmlNode newNode = xmlBaseFile.CreateElement(split[0]);
									parent.AppendChild(newNode);
									try
									{
										current = parent.SelectSingleNode(split[0] + "[last()]");
									}
									catch
									{
										Console.WriteLine(split[0] + "[last()]");
									}
								}
								parent = current;
							}
						}
					}
                    try
                    {


                        // Walks every step but the last to rebuild the parent path. For
                        // "Asset/Values/Standard/Name" this gives val "Asset/Values/Standard", and
                        // Name under it is replaced with a new element carrying the fix file's
                        // text.
                        nodes = line.Split('/');
                        val = "";
                        XmlNode node = newTopNodeBaseFile;
                        XmlNode current = newTopNodeBaseFile;
                        for (int i = 0; i < nodes.Length - 1; i++)
                        {
                            if (nodes[i].Length != 0)
                            {
                                current = node.SelectSingleNode(nodes[i]);
                                if (current != null)
                                {
                                    node = current;
                                }

                                val += nodes[i];
                                if (i < nodes.Length - 2) val += "/";
                            }
                        }
                        XmlNode newChild = xmlBaseFile.CreateElement(newTopNodeFixFile.Name);
                        newChild.InnerText = newTopNodeFixFile.InnerText;


                        XmlNode parentOld = newTopNodeBaseFile.SelectSingleNode(val);
                        XmlNode child = parentOld.SelectSingleNode(newTopNodeFixFile.Name);

                        // Replaces only the first child with that name. If anything in this block
                        // throws, the catch skips this path and the reference value stays.
                        parentOld.ReplaceChild(newChild, child);
                    } 
                    catch { };

                }
			}

            XmlNode ModOpNode = rootBaseFile.SelectSingleNode("//ModOps/ModOp");

            // A path that starts with // searches from the document root, so every VectorElement
            // under any Item in the whole document is removed, not only those under ModOpNode.
            foreach (XmlNode n in ModOpNode.SelectNodes("//Item/VectorElement"))
            {
                n.ParentNode.RemoveChild(n);
            }
			// Takes the first Standard/GUID in the document and sets it as the ModOp's GUID
			// attribute; SetNamedItem replaces an existing GUID attribute.
			string guid = ModOpNode.SelectSingleNode("//Standard/GUID").InnerText;

			XmlAttribute newAttrib = xmlBaseFile.CreateAttribute("GUID");
			newAttrib.Value = guid;

			ModOpNode = rootBaseFile.SelectSingleNode("//ModOps/ModOp");
			ModOpNode.Attributes.SetNamedItem(newAttrib);

			// The target path is relative to the working directory; completeAsset reloads the file
			// from there.
			xmlBaseFile.Save (xmlTarget);
		}

		/// <summary>
		/// Writes only while cc.ok is absent, and the first write creates cc.ok, so further
		/// messages are dropped until that file is removed. cc.txt is written first, so it is
		/// complete whenever cc.ok exists.
		/// </summary>
		static void statusOut(string status)
		{
			if (!File.Exists("cc.ok"))
			{
				File.WriteAllText("cc.txt", status);
				File.WriteAllText("cc.ok", status);
			}
		}

		/*
		 * 
		 * Keep only the original texts that are referenced by the collection
		 * 
		 */
		static void cleanLanguage()
		{
			XmlDocument document = new XmlDocument();

			List<String> list = new List<String>();
			document.Load("collection.xml");
			XmlNode root = document.DocumentElement;

			// Rarity sits in Values/Item, so two levels up is Values, which holds Standard/GUID.
			foreach (XmlNode node in root.SelectNodes("//Asset/Values/Item/Rarity"))
			{
				var node2 = node.ParentNode.ParentNode;
				rarity.Add(node2.SelectSingleNode("Standard/GUID").InnerText + "->" + node.InnerText);
			}

			foreach (XmlNode node in root.SelectNodes("//Asset/Values/Object/Variations/Item/Filename"))
			{
				// Filename sits in Values/Object/Variations/Item, so four levels up is Values. The
				// display name falls back to the GUID when no text is known.
				string s = node.ParentNode.ParentNode.ParentNode.ParentNode.SelectSingleNode("Standard/GUID").InnerText;

				string t = s;

				if (globalLang.ContainsKey(s))
				{
					t = globalLang[s];
				}
				modelsCache.Add(s + "->" + t);
				modelsCFGCache.Add(s+"->"+node.InnerText);
			}

			// These fixed GUIDs have their texts kept in addition to those that the collection
			// references. Repeated entries change nothing, because the list is only searched.
			list.Add("2111001");
			list.Add("2121100");
			list.Add("1340001");
			list.Add("1340003");
			list.Add("1340005");
			list.Add("1340007");
			list.Add("1340009");
			list.Add("1340011");
			list.Add("1340013");
			list.Add("1340015");
			list.Add("1340017");
			list.Add("1340018");
			list.Add("1340019");
			list.Add("1340021");
			list.Add("1340023");
			list.Add("1340025");
			list.Add("1340027");
			list.Add("1340029");
			list.Add("180025");
			list.Add("180023");
			list.Add("180045");
			list.Add("800384");
			list.Add("800385");
			list.Add("800386");
			list.Add("800387");
			list.Add("800390");
			list.Add("800432");
			list.Add("800384");
			list.Add("800385");
			list.Add("800386");
			list.Add("800387");
			list.Add("800390");
			list.Add("800432");
			list.Add("800433");
			list.Add("800703");
			list.Add("801999");
			list.Add("110934");
			list.Add("133700000");
			list.Add("1414010000");
			list.Add("1414010003");
			list.Add("1414010005");
			list.Add("1414010007");
			list.Add("112132");
			list.Add("803423");
			list.Add("803421");
			list.Add("803422");

			list.Add("2221100");

			// Includes skins and stuff

			foreach (XmlNode xN in root.SelectNodes("//Asset/Values/Standard/GUID"))
			{
				
				list.Add(xN.InnerText);
			}
			
			foreach (XmlNode xN in root.SelectNodes("//Asset/Values/Standard/InfoDescription"))
			{

				list.Add(xN.InnerText);
			}

			foreach (XmlNode xN in root.SelectNodes("//Asset/Values/Object/Skins/SkinList/Item/SkinAssetGuid"))
			{
				list.Add(xN.InnerText);
			}
			foreach (XmlNode xN in root.SelectNodes("//Asset/Values/Skin/SkinName"))
			{

				list.Add(xN.InnerText);
			}
			foreach (XmlNode xN in root.SelectNodes("//Asset/Values/Skin/SkinDescription"))
			{

				list.Add(xN.InnerText);
			}

			foreach (XmlNode xN in root.SelectNodes("//Product/ProductCategory"))
			{

				list.Add(xN.InnerText);
			}
			

			// One GUID per line, read from the working directory. If the file is missing, the read
			// throws out of cleanLanguage before the text lists are filtered.
			foreach(string s in File.ReadAllLines("include_texts.txt"))
			{
				list.Add(s);
			}

			List<String> new_list2 = new List<string>();
			foreach (string s in textOriginalCache)
			{
				// Text before the first '-' is the GUID, so "123->Name" gives "123".
				string num = s.Split('-')[0];
				if (list.Contains(num))
				{
					new_list2.Add(s);
					textCache.Add(s);
				}
			}
			// saveCache writes this filtered list to texts_original.cache, and the same lines are
			// appended to textCache after the mod texts.
			textOriginalCache = new_list2;
		}

		static void addInternalMods()
		{
			// One document is reused for every file. integrate is called with isModTool false, so
			// only the caches are filled.
			XmlDocument xOrig = new XmlDocument();

			DirectoryInfo di = new DirectoryInfo(@"..\EditorFiles\_tAll");
			string[] files = di.GetFiles("*.xml").Select(file => file.FullName).ToArray();

			foreach (string file in files)
			{
				
				xOrig.Load(file);
				integrate(xOrig,false);
			}
		}

		/// <summary>
		/// Treats each immediate subfolder as a mod. Folders whose names start with '.' or '-' are
		/// skipped, and so is any mod without assets.xml. For the rest, the language is read, the
		/// assets are integrated, and every data subfolder except config is copied to
		/// ..\modgraphics\data.
		/// </summary>
		static void addExternalMods(string folder, string info)
		{


			XmlDocument xOrig = new XmlDocument();
			XmlDocument xTexts = new XmlDocument();

			DirectoryInfo di = new DirectoryInfo(folder);
			string[] mods = di.GetDirectories().Select(mod => mod.FullName).ToArray();

			bool texts_fail;
			int mod_num_i = 0;
			foreach (string mod_tmp in mods)
			{
				string[] mod_tmp_s = mod_tmp.Split(Path.DirectorySeparatorChar);

				if ((mod_tmp_s.Last().First() != '.') && mod_tmp_s.Last().First() != '-')
				{
					statusOut(info + "|" + mod_tmp_s.Last() + ";" + mod_num_i.ToString() + ";" + g_tasks.ToString());

					texts_fail = false;

					try
					{
						this_author = Array.Find(File.ReadAllLines(mod_tmp + @"\modinfo.json"), (string ele) => ele.Contains("CreatorName"));
						// For a line like "CreatorName": "X", splitting on '"' gives ["  ",
						// "CreatorName", ": ", "X", ","], so index 3 is X. If no line matches,
						// Find returns null, Split throws, and the author becomes "unknown".
						this_author = this_author.Split('"')[3];
					}
					catch
					{
						this_author = "unknown";
					}

					try
					{
						// A mod without an asset file is skipped entirely: nothing is copied, and
						// the progress counter does not advance.
						xOrig.Load(mod_tmp + @"\data\config\export\main\asset\assets.xml");

					}
					catch { continue; }


					try
					{
						// xTexts is reused across mods, and the flag stops a failed load from
						// integrating the previous mod's texts again.
						xTexts.Load(mod_tmp + @"\data\config\gui\texts_" + g_lang + ".xml");
					}
					catch
					{
						texts_fail = true;
					}

					bool isModTool = false;
					// Only mods with this tag file have editor files written by integrate.
					if (File.Exists(mod_tmp + @"\modtool.tag"))
					{
						isModTool = true;
					}


					if (!texts_fail)
					{
						// The language is read before the assets, so the file names built in
						// integrate can use the mod's own texts.
						integrateLanguage(xTexts);
					}
					integrate(xOrig, isModTool);


					// COPY mod
					DirectoryInfo dataDir = new DirectoryInfo(mod_tmp + @"\data");
					DirectoryInfo[] Dir = dataDir.GetDirectories();
					foreach (DirectoryInfo d in Dir)
					{
						if (d.Name != "config")
						{
							// Any existing file is kept unless force_model_copy is set.
							Copy(d.FullName, @"..\\modgraphics\\data\\" + d.Name, false, force_model_copy);

						}
					}
					mod_num_i++;
				}
			}
		}

		/// <summary>
		/// Wraps the two paths in DirectoryInfo objects and hands them to CopyAll.
		/// </summary>
		public static void Copy(string sourceDirectory, string targetDirectory,bool verbose = false, bool force = false)
		{
			DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
			DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

			CopyAll(diSource, diTarget,verbose,force);
		}

		/// <summary>
		/// Copy all files to target folder.
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <param name="verbose">Verbose (will wirte all filenames to standard out)</param>
		/// <param name="force">Replace all files?</param>
		/// </summary>
		public static void CopyAll(DirectoryInfo source, DirectoryInfo target, bool verbose = false, bool force = false)
		{
			// CreateDirectory does nothing when the folder exists, so repeated runs can copy into
			// the same target.
			Directory.CreateDirectory(target.FullName);

			// Copy each file into the new directory.
			foreach (FileInfo fi in source.GetFiles())
			{
				if (verbose)
				{
					Console.WriteLine(@"Copying {0}\{1}", target.FullName, fi.Name);
				}
				try
				{
					// Without overwrite, CopyTo throws for an existing file, and the catch leaves
					// that file as it was.
					fi.CopyTo(Path.Combine(target.FullName, fi.Name), force);

				}
				catch
				{
					if (verbose) Console.WriteLine("{1} already exists.", target.FullName, fi.Name);
				}


			}

			// Copy each subdirectory using recursion.
			foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
			{
				DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
				// Subfolders are always copied without verbose output and with the global force
				// flag, whatever the caller passed.
				CopyAll(diSourceSubDir, nextTargetSubDir, false, force_model_copy);
			}
		}


		/// <summary>
		/// Reads each GUID/Text pair under ModOp into textCache and globalLang. A Text node missing
		/// either child throws and stops the rest of the file, but pairs read before it remain.
		/// </summary>
		public static void integrateLanguage(XmlDocument lang)
		{
			try
			{
				XmlNodeList l = lang.DocumentElement.SelectNodes("//ModOp/Text");
				string guid = "";
				string text = "";

				foreach (XmlNode node in l)
				{

					guid = node.SelectSingleNode("GUID").InnerText;

					text = node.SelectSingleNode("Text").InnerText.Replace("<br/>", "").Replace("<br>", "");
					textCache.Add(guid + "->" + text);
					globalLang[guid] = text;
				}
			}
			catch { Console.WriteLine("Something went wrong. Who cares?"); }
		}

		/// <summary>
		/// Looks up the first _tAll file named "&lt;BaseAssetGUID&gt; [...].xml" and wraps the node
		/// in an AddPrevSibling ModOp. FixFile then merges it onto that reference and saves it as
		/// &lt;guid&gt;.xml in the working directory; the file is reloaded and a copy of its Asset
		/// returned. With no matching file, the result is null.
		/// </summary>
		public static XmlNode completeAsset(XmlNode node)
		{
			string guid = node.SelectSingleNode("BaseAssetGUID").InnerText;

			XmlDocument xTarget = new XmlDocument();
			XmlDocument xRef = new XmlDocument();
			XmlNode Asset = null;

			string[] fitting_Files = Directory.GetFiles(@"..\EditorFiles\_tAll", guid + " [*.xml");

			if (fitting_Files.Length > 0)
			{
				string currentFile = fitting_Files[0];
				xRef.Load(currentFile);


				string xmlComplete;

				xmlComplete = "<ModOps><ModOp GUID='" + guid + "' Type='AddPrevSibling'></ModOp></ModOps>";
		
				xTarget.Load(new StringReader(xmlComplete));
				xTarget.SelectSingleNode("//ModOp").AppendChild(xTarget.ImportNode(node, true));
				
				FixFile(xRef, xTarget, guid + ".xml");

				//Load fixed file
				xTarget.Load(guid + ".xml");
				Asset = xTarget.SelectSingleNode("//ModOp/Asset").CloneNode(true);
			}

			return Asset;
		}



		/// <summary>
		/// Wraps a copy of the node in a fresh ModOps/ModOp document and saves it under the given
		/// name.
		/// </summary>
		public static void NodeToFile(XmlNode node, string filename)
		{

			XmlDocument xTarget = new XmlDocument();
			try
			{
				xTarget.LoadXml("<ModOps><ModOp></ModOp></ModOps>");
			}
			catch
			{
				
				Console.WriteLine(filename);
			}

			XmlNode insNode = xTarget.SelectSingleNode("//ModOp");

			if (insNode == null) Console.WriteLine("insNode is null");
			insNode.AppendChild(xTarget.ImportNode(node, true));

			xTarget.Save(filename);

		}
		/// <summary>
		/// For each asset with a GUID and a Template, records its icon, regions, skin texts and
		/// factory inputs and outputs in the caches. If isModTool is set, it also copies the
		/// asset's ModOp into a new document. The document gets an author entry and is saved to
		/// _tAll and, when the template matches a group, to a per-category folder.
		/// </summary>
		public static void integrate(XmlDocument doc, bool isModTool = true)
		{

			XmlDocument xTarget = new XmlDocument();

			XmlNodeList nlist = doc.DocumentElement.SelectNodes("/ModOps/ModOp/Asset");
			string guid = "";
			string template = "";
			string icon = "";

			string prodchain = "";

			// An exception not caught by an inner try ends the loop and skips the remaining assets
			// of the document without any message.
			try
			{



			// The loop removes and re-appends nodes in this document, so it iterates over a list
			// taken in advance instead of the live node list.
			foreach (XmlNode n in nlist.Cast<XmlNode>().ToList())
			{
				// ich hatte mal ein fall wo zwei asset nodes existierten - habe jetzt einen klon gezogen
					XmlNode premod = n.CloneNode(true);
					XmlNode node;

				// GUID
					if ((node = premod.SelectSingleNode("Values/Standard/GUID")) != null)
					{
						guid = node.InnerText;

						if (!guidsCache.Contains(guid))
						{
							guidsCache.Add(guid);
						}

					}
					else
					{
						// The printed GUID is the one from the previous asset, because guid keeps
						// its last value.
						Console.WriteLine("ERROR: " + guid);
						continue;
					}

					XmlNode completeAssetNode = null;
					if ((node = premod.SelectSingleNode("Template")) != null)
					{
						template = node.InnerText;
					}
					else
					{
						// Template missing in Asset
						continue;
					}

					if (completeAssetNode != null)
					{
						premod = completeAssetNode;
					}
					else
					{
						// As the code stands, premod becomes n itself, so the reads below and the
						// re-append act on the document's own asset node.
						premod = n;
					}


					icon = System.IO.Path.GetFullPath("..") + "\\res\\noicon.png";
					if (template == "ItemEffectTargetPool")
					{
						icon = System.IO.Path.GetFullPath("..") + "\\res\\icon_list.png";
					}
					else if (template == "AssetPool")
					{
						icon = System.IO.Path.GetFullPath("..") + "\\res\\icon_pool.png";
					}
					else if((node = premod.SelectSingleNode("Values/Standard/IconFilename")) != null)
					{
						icon = System.IO.Path.GetFullPath("..") + "\\modgraphics\\" + node.InnerText.Replace('/','\\');

					}

					iconCache.Add(guid + "->" + icon);


					//ModToolProductionChain:
					if ((node = premod.SelectSingleNode("ModTool/ModToolProductionChain")) != null)
					{
						prodchain = node.InnerText;
						// The production chain GUID is given the same icon as the asset that names
						// it.
						iconCache.Add(prodchain + "->" + icon);
					}




					// NAME
					if ((node = premod.SelectSingleNode("Values/Skin/SkinName")) != null)
					{
						// SkinName holds a text GUID that is translated now, so a text not yet in
						// globalLang is stored as empty.
						textCache.Add(guid + "->" + translate(node.InnerText));


					}

					// DESCRIPTION

					if ((node = premod.SelectSingleNode("Values/Skin/SkinDescription")) != null)
					{
						// The line is keyed by the description's text GUID, not by the asset GUID.
						textCache.Add(node.InnerText + "->" + translate(node.InnerText));


					}

					if ((node = premod.SelectSingleNode("Values/Building/AssociatedRegions")) != null)
					{
						regionsCache.Add(guid + "->" + node.InnerText);
					}
					if ((node = premod.SelectSingleNode("Values/Product/AssociatedRegion")) != null)
					{
						regionsCache.Add(guid + "->" + node.InnerText);
					}



					// Only the first output product is read. For example, with "1010" already
					// mapped to "100", factory 200 producing 1010 makes the entry "100;200".
					if ((node = premod.SelectSingleNode("Values/FactoryBase/FactoryOutputs/Item/Product")) != null && !unsupported.Contains(guid))
					{

						if (outCacheDict.ContainsKey(node.InnerText))
						{
							// The joined string is split, so "123" is added even when "1234"
							// is already listed.
							if (!outCacheDict[node.InnerText].Split(';').Contains(guid))
							{
								outCacheDict[node.InnerText] += ";" + guid;
							}
						}
						else
						{
							outCacheDict[node.InnerText] = guid;
						}

					}


					// Only the first two input items are read, and each is added to the factory's
					// entry once.
					if ((node = premod.SelectSingleNode("Values/FactoryBase/FactoryInputs/Item[1]/Product")) != null && !unsupported.Contains(guid))
					{
						if (inCacheDict.ContainsKey(guid))
						{
							if (!inCacheDict[guid].Split(';').Contains(node.InnerText))
							{
								inCacheDict[guid] += ";" + node.InnerText;
							}
						}
						else
						{
							inCacheDict[guid] = node.InnerText;
						}
					}
					if ((node = premod.SelectSingleNode("Values/FactoryBase/FactoryInputs/Item[2]/Product")) != null && !unsupported.Contains(guid))
					{
						if (inCacheDict.ContainsKey(guid))
						{
							if (!inCacheDict[guid].Split(';').Contains(node.InnerText))
							{
								inCacheDict[guid] += ";" + node.InnerText;
							}
						}
						else
						{
							inCacheDict[guid] = node.InnerText;
						}
					}
					
				
					// remove default mod content
					if (isModTool)
					{
						//GLOBAL FILE
						xTarget.LoadXml("<ModOps></ModOps>");

					// The asset is detached and a copy re-appended to its ModOp, so it moves to
					// the end. The whole ModOp, with any sibling assets it holds, is then imported
					// into the new document.
					XmlNode ModOpPresent = n.ParentNode;

					try
					{

						ModOpPresent.RemoveChild(n);
						ModOpPresent.AppendChild(doc.ImportNode(premod, true));
					}
					catch { Console.WriteLine("ERROR remove-append"); }


					xTarget.DocumentElement.SelectSingleNode("/ModOps").AppendChild(xTarget.ImportNode(ModOpPresent, true));




					string LangVal = guid;
					if(globalLang.ContainsKey(guid))
					{
						LangVal = globalLang[guid];
					}


					// A GUID with the text "Mill" gives "123 [Mill_MOD].xml"; a GUID without text
					// repeats itself inside the brackets.
					string filename = guid + " [" + LangVal + "_MOD].xml";
					string filepath = "";
					 
					if(templatesProduct.Contains(template))
					{
						filepath = @"..\EditorFiles\_pProductsMODs\";
					}
					else if (templatesFarm.Contains(template))
					{
						filepath = @"..\EditorFiles\_tFarmsMODs\";
					}
					else if (templatesFactory.Contains(template))
					{
						filepath = @"..\EditorFiles\_tFactoriesMODs\";
					}
					else if (templatesItem.Contains(template))
					{
						filepath = @"..\EditorFiles\_iItemsMODs\";
					}
					else if (templatesVehicle.Contains(template))
					{
						filepath = @"..\EditorFiles\_sShipsMODs\";
					}
					else if (templatesPublic.Contains(template))
					{
						filepath = @"..\EditorFiles\_tPublicMODs\";
					}
					else if (templatesSkin.Contains(template))
					{
						filepath = @"..\EditorFiles\_lSkinsMODs\";
					}
					else if (template == "ProductionChain")
					{
						filepath = @"..\EditorFiles\_lProdChainMODs\";
					}
					else if (template == "ConstructionCategory")
					{
						filepath = @"..\EditorFiles\_lMenuMODs\";
					}
					else if (template == "ItemEffectTargetPool")
					{
						filepath = @"..\EditorFiles\_lEffectsMODs\";
					}
					else if (template == "Farmfield")
					{
						filepath = @"..\EditorFiles\_tFarmfieldsMODs\";
					}
					
					// Strips every character that the platform forbids in file names, so "123
					// [A/B_MOD].xml" becomes "123 [AB_MOD].xml".
					filename = RemoveInvalidChars(filename);


					string currentauthor = this_author;

					// Only assets that reference a base asset get this early save to _tAll, made
					// before the author tag is added. The saves below write the same node again.
					if (xTarget.SelectSingleNode("//BaseAssetGUID") != null)
					{
						xTarget.Save("..\\EditorFiles\\_tAll\\" + filename);
					}
					//global node for tmg
						
					try
					{
						var CommentList = xTarget.SelectNodes("//comment()");
						foreach(XmlNode n_comment in CommentList)
						{
							// The first comment that starts with "Author:" or "Autor:" wins, and
							// the name is the text between the first and second colon, so "Author:
							// X" gives "X".
							string comment = n_comment.Value.Trim();
							if (comment.StartsWith("Author:") || comment.StartsWith("Autor:"))
							{
								currentauthor = n_comment.Value.Split(':')[1].Trim();
								break;
							}
						}
					}
					catch { }



					try
					{
						XmlNode modtool = xTarget.SelectSingleNode("//ModTool");

						// With no ModTool element, one is added to the first Asset with the
						// author. An existing ModToolAuthor is overwritten only when it holds
						// "unknown".
						if (modtool == null)
						{
							XmlNode tmp = xTarget.CreateNode("element", "ModTool", "");

							XmlNode tmp_created = xTarget.SelectSingleNode("//Asset").AppendChild(tmp);

							tmp = xTarget.CreateNode("element", "ModToolAuthor", "");

						tmp.InnerText = currentauthor;

						tmp_created.AppendChild(tmp);

					}
					else
					{
						XmlNode tmp_created = xTarget.SelectSingleNode("//ModTool/ModToolAuthor");
						if (tmp_created == null)
						{
							XmlNode tmp = xTarget.CreateNode("element", "ModToolAuthor", "");

							tmp.InnerText = currentauthor;

							modtool.AppendChild(tmp);
						}
						else if (tmp_created.InnerText == "unknown")
						{
							tmp_created.InnerText = currentauthor;
						}


					}
				}
				catch { Console.WriteLine(filename); }


				try
				{
						
						// The file goes to _tAll under the cleaned name, so CreateCollection picks
						// it up on the next merge.
						xTarget.Save("..\\EditorFiles\\_tAll\\" + filename);
				}
				catch { Console.WriteLine(@"..\EditorFiles\_tAll\" + filename); }
				//specific node for tmg
				if (filepath != "")
				{
					// A failed save prints the node name, and the document's other assets go on.
					try
					{
						xTarget.Save(filepath + filename);
					}
					catch { Console.WriteLine(filename); }
				}

				try
				{
					xTarget.Save("..\\EditorFiles\\_tAll\\" + filename);
				}
				catch { Console.WriteLine(filename); }


					

				}

				}
			}
			catch { }
		}

		/// <summary>
		/// Splits on every invalid character and joins the pieces, so each invalid character is
		/// dropped.
		/// </summary>
		public static string RemoveInvalidChars(string filename)
		{
			return string.Concat(filename.Split(Path.GetInvalidFileNameChars()));
		}

		/// <summary>
		/// Merges the first ModOp of every XML file in _tAll, in the order GetFiles returns them,
		/// into collection.xml in the working directory. ModOps whose first template is
		/// ConstructionCategory are also written to the global build menu file. Progress is
		/// reported only when verbose is set.
		/// </summary>
		public static void CreateCollection(bool verbose = false)
		{

			XmlDocument xTarget = new XmlDocument();
			XmlDocument xTargetMenu = new XmlDocument();
			XmlDocument xLoad = new XmlDocument();

			string xmlTemplate = "<ModOps></ModOps>";

			xTarget.Load(new StringReader(xmlTemplate));
			xTargetMenu.Load(new StringReader(xmlTemplate));

			DirectoryInfo di = new DirectoryInfo(@"..\EditorFiles\_tAll");
			string[] files = di.GetFiles("*.xml").Select(file => file.FullName).ToArray();


			XmlNode rootNode = xTarget.DocumentElement.SelectSingleNode("/ModOps");
			XmlNode rootNodeMenu = xTargetMenu.DocumentElement.SelectSingleNode("/ModOps");

			int i = 0;
			foreach (string file in files)
			{
				if (verbose && i % 100 == 0)
				{
					statusOut("|Creating collection...;" + i.ToString() + ";" + files.Length.ToString());
				}
				// xLoad is reused, and nodes are imported into the target documents before the
				// next Load replaces its content.
				xLoad.Load(file);
				XmlNode ModOp = xLoad.DocumentElement.SelectSingleNode("//ModOp");

				XmlNode importedModOp = xTarget.ImportNode(ModOp, true);
				rootNode.AppendChild(importedModOp);
				i++;
				//Menu only
				XmlNode template = xLoad.SelectSingleNode("//Asset/Template");
				// Only the first Asset/Template in each file is checked for the menu.
				if (template != null && template.InnerText == "ConstructionCategory")
				{
					XmlNode newModOp = xTargetMenu.ImportNode(ModOp, true);
					rootNodeMenu.AppendChild(newModOp);
				}
			}



			xTarget.Save("collection.xml");
			xTargetMenu.Save(@"..\EditorFiles\_lGlobalBuildMenu\org\000000 BuildMenus.xml");
			statusOut("|Creating collection...;" + files.Length.ToString() + ";" + files.Length.ToString());



		}
	}
}
