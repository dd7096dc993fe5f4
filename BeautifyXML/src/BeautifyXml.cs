/*
 * Reformats an XML file by loading and saving it, and with the -c switch inserts readable comments
 * next to elements whose text is a known GUID. Main reads the German text table into the shared
 * translator dictionary, saves the source to the destination, and then lets commentFile reopen
 * that saved file. commentFile uses ReadProperties to choose which element names to annotate and
 * translate to look up each element's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace BeautifyXML
{
    class BeautifyXML
    {
        /// <summary>
        /// Maps GUID text to display text; it is filled once by ReadDictionary and read only
        /// through translate.
        /// </summary>
        public static Dictionary<string, string> translator = new Dictionary<string, string>();

        static void Main(string[] args)
        {
            // Parameterhandling

            if (args.Length < 1)
            {
                // Running with no arguments prints usage and exits with code 1 before any file is
                // touched.
                Console.WriteLine("");
                Console.WriteLine("-----------------------------------");
                Console.WriteLine("BeautifyXML 1.0, 2022 by Lornetec");
                Console.WriteLine("-----------------------------------");
                Console.WriteLine("Syntax:");
                Console.WriteLine("BeautifyXML <source> [-d:dest] [-c]");
                Console.WriteLine("");
                Console.WriteLine("Formats XML document");
                Console.WriteLine("");
                Console.WriteLine("-c add comments for GUIDs");
                Console.WriteLine("");
                Environment.Exit(1);
            }
            
            XmlDocument xmlDoc = new XmlDocument();

            // read language

            ReadDictionary("german");

            // set destination

            string destFile = "";

            try
            {
                // First throws when no argument contains "-d:", so the catch falls back to args[0]
                // and the output overwrites the source. Remove(0, 3) turns "-d:out.xml" into
                // "out.xml".
                destFile = args.First((param) => param.Contains("-d:")).Remove(0, 3);
            }
            catch
            {
                destFile = args[0];
            }

            // load file

            try
            {
                xmlDoc.Load(args[0]);
            }
            catch
            {
                Console.WriteLine("error opening file: " + args[0]);
                Environment.Exit(1);
            }

            // write file

            try
            {
                // The destination must be written before commenting, because commentFile reloads
                // it from disk rather than reusing xmlDoc.
                xmlDoc.Save(destFile);
               
            }
            catch
            {
                Console.WriteLine("error writing file: " + destFile);
                Environment.Exit(1);
            }


            // add comments
            
            if (args.Contains("-c"))
            {
                commentFile(destFile);
            }
            
            Environment.Exit(0);
        }

        static List<string> ReadProperties()
        {
            // The relative path is resolved against the current working directory, not the
            // program's location.
            string propertyFile = @"..\source_xml\properties.xml";
            XmlDocument xmlProperties = new XmlDocument();
            xmlProperties.Load(propertyFile);

            XmlNodeList xmlProps = xmlProperties.DocumentElement.SelectNodes("//*");
            List<string> shortProps = new List<string>();

            Console.Write("reading properties file...");
            // An element name is kept when that element's whole text is exactly "0". A name can be
            // added once for each matching occurrence.
            foreach (XmlNode xd in xmlProps)
            {
                if (xd.InnerText.Equals("0")) {
                    shortProps.Add(xd.Name);
                }

            }
            Console.WriteLine("done.");

            return shortProps;
        }

        static int ReadDictionary(string language)
        {
            Console.Write("reading language file...");
            XmlDocument xmlTranslator = new XmlDocument();
            xmlTranslator.Load(@"..\source_xml\texts_" + language + ".xml");

            foreach (XmlNode xd in xmlTranslator.DocumentElement.SelectNodes("//Texts/Text"))
            {
                // Dictionary.Add throws on a repeated GUID, and nothing here catches it.
                translator.Add(xd.SelectSingleNode("GUID").InnerText, xd.SelectSingleNode("Text").InnerText);

            }
            Console.WriteLine("done.");
            return 1;
        }

        static string translate(string guid)
        {
            if (translator.ContainsKey(guid))
            {
                return translator[guid];
            }
            // Unknown GUIDs give an empty string, which fails the Length > 3 test in commentFile,
            // so no comment is added.
            return "";
        }

        static void commentFile(string xmlFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFile);

            // remove existing comments (except author comments)
            foreach (XmlNode xd in xmlDoc.SelectNodes("//comment()").Cast<XmlNode>().ToList())
            {
                if (!xd.Value.Contains("Author:") && !xd.Value.Contains("Autor:"))
                {
                    xd.ParentNode.RemoveChild(xd);
                }
            }

            XmlNodeList xmlAttributs = xmlDoc.DocumentElement.SelectNodes("//*");
            XmlComment newComment = null;
            string Comment;

            List<string> shortProps = ReadProperties();
            
            // read attribs
            foreach (XmlNode xd in xmlAttributs)
            {
                // InnerXml without '<' means the element has no child elements or other markup, so
                // only leaf text elements are annotated.
                if (shortProps.Contains(xd.Name) && !xd.InnerXml.Contains("<"))
                {
                    Comment = translate(xd.InnerText);

                    // Translations of three characters or fewer are skipped.
                    if (Comment.Length > 3)
                    {
                        foreach (char invalid_char in Path.GetInvalidFileNameChars())
                        {
                            Comment = Comment.Replace(invalid_char, '_');
                        }

                        // Drops every run of characters outside U+0020 to U+00FF, including
                        // control characters and anything beyond Latin-1.
                        Comment = Regex.Replace(Comment, @"[^\u0020-\u00ff]+", "");
                        Comment = Comment.Replace("<", string.Empty);
                        Comment = Comment.Replace(">", string.Empty);
                        Comment = Comment.Replace("!", string.Empty);
                        // A comment may not contain "--", so each run of hyphens becomes one.
                        while (Comment.Contains("--"))
                        {
                            Comment = Comment.Replace("--", "-");
                        }

                        // A 200-character text becomes a space, its first 128 characters, then
                        // "... ". The padding spaces also stop a trailing hyphen from joining the
                        // closing delimiter as "--->".
                        if (Comment.Length > 128) 
                        {
                            Comment = " " + Comment.Substring(0, Math.Min(Comment.Length, 128)) + "... ";
                        }
                        else
                        {
                            Comment = " " + Comment + " ";
                        }

                        try
                        {
                            newComment = xmlDoc.CreateComment(Comment);
                        }
                        catch
                        {
                            Console.WriteLine(Comment);
                        }
                        

                        if (xd.ParentNode != null)
                        {
                            try
                            {
                                // The comment becomes the element's following sibling, so it
                                // appears right after the element's closing tag.
                                xd.ParentNode.InsertAfter(newComment, xd);
                            }
                            catch
                            {
                                Console.WriteLine(Comment);
                            }
                        }
                    }
                    
                }
            }

            // Saves over the file it loaded.
            xmlDoc.Save(xmlFile);
        }
    }
}
