using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace QTouch.Servies
{
    /// <summary>
    /// Loads the IC body definitions from the XML files in data\ICBody\ under the executable's
    /// folder.
    /// </summary>
    public static class IcBodyManager
    {
        #region Public Properties

        public static List<BodyInformation> BodyInfoList { get; private set; }

        #endregion
        

        #region Fields

        // Read from bottom layer folder in .../Q-Touch/bin
        private const string BodyListPath = @"data\ICBody\";
        

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false if the folder has no XML files or any body file lacks a required element.
        /// With no files, BodyInfoList is left unchanged. After a missing element, it holds only
        /// the bodies read so far, unsorted. Malformed XML, unparsable values or a missing folder
        /// throw instead.
        /// </summary>
        public static bool GetIcBodyList()
        {
            var path = FileService.GetExecutionPath();
            if (path.EndsWith(@"\") == false)
            {
                path = path + @"\";
            }
            var bodyListSearchPath = path + BodyListPath;
            var fileList = Directory.GetFiles(bodyListSearchPath, "*.xml");
            if (fileList.Length == 0)
            {
                return false;
            }

            //get all supported Body information
            BodyInfoList = new List<BodyInformation>();
            foreach (var file in fileList)
            {
                // Order.xml only sets the display order; SortBodyOrder reads it afterwards.
                if (file.EndsWith("Order.xml"))
                {
                    // The "Order.xml" file is not supported body
                    continue;
                }
                var xmlFile = new XmlDocument();
                xmlFile.Load(file);

                //process Body name
                var bodyNameNode = xmlFile.SelectSingleNode("ICBodyConfig/BodyName") as XmlElement;
                if (bodyNameNode == null)
                {
                    return false;
                }
                var bodyInformation = new BodyInformation
                {
                    BodyName = bodyNameNode.GetAttribute("Value")
                };

                //process Max touch key number
                var maxTouchKeyNumberNode = xmlFile.SelectSingleNode("ICBodyConfig/MaxTouchKeyNumber") as XmlElement;
                if (maxTouchKeyNumberNode == null)
                {
                    return false;
                }
                bodyInformation.MaxTouchKeyNumber = Convert.ToInt32(maxTouchKeyNumberNode.GetAttribute("Value"));
                // A body with zero keys is still listed, but marked disabled.
                bodyInformation.Enabled = bodyInformation.MaxTouchKeyNumber != 0;

                //process support group option
                var supportGroupNode = xmlFile.SelectSingleNode("ICBodyConfig/SupportGroup") as XmlElement;
                if (supportGroupNode == null)
                {
                    return false;
                }
                bodyInformation.IsSupportGroup = Convert.ToBoolean(supportGroupNode.GetAttribute("Value"));

                //process support Enlarge option
                var supportEnlargeNode = xmlFile.SelectSingleNode("ICBodyConfig/SupportEnlarge") as XmlElement;
                if (supportEnlargeNode == null)
                {
                    return false;
                }
                bodyInformation.IsSupportEnlargeOption = Convert.ToBoolean(supportEnlargeNode.GetAttribute("Value"));
                // MaxTimes is read even when enlarge is unsupported, so every SupportEnlarge
                // element needs a numeric MaxTimes.
                bodyInformation.MaxEnlargeTimes = Convert.ToInt32(supportEnlargeNode.GetAttribute("MaxTimes"));
                bodyInformation.EnlargeOptions = supportEnlargeNode.GetAttribute("Options");

                //process support Group Enlarge option
                var supportGroupEnlargeNode = xmlFile.SelectSingleNode("ICBodyConfig/SupportGroupEnlarge") as XmlElement;
                if (supportGroupEnlargeNode == null)
                {
                    return false;
                }
                bodyInformation.IsSupportGroupEnlarge = Convert.ToBoolean(supportGroupEnlargeNode.GetAttribute("Value"));

                //process support Antiinterference option
                var supportAntiInterferenceNode = xmlFile.SelectSingleNode("ICBodyConfig/SupportAntiInterference") as XmlElement;
                if (supportAntiInterferenceNode == null)
                {
                    return false;
                }
                bodyInformation.IsSupportAntiInterference = Convert.ToBoolean(supportAntiInterferenceNode.GetAttribute("Value"));

                // process support automatic generation option
                var autoGenerationGuiNode = xmlFile.SelectSingleNode("ICBodyConfig/AutoGenerationGui") as XmlElement;
                if (autoGenerationGuiNode == null)
                {
                    return false;
                }
                bodyInformation.AutoGenerationGui = Convert.ToBoolean(autoGenerationGuiNode.GetAttribute("Value"));

                //process Demo code path
                if (bodyInformation.AutoGenerationGui == true)
                {
                    var demoCodePacthNode = xmlFile.SelectSingleNode("ICBodyConfig/DemoCodePath") as XmlElement;
                    if (demoCodePacthNode == null)
                    {
                        return false;
                    }
                    bodyInformation.DemoCodePath = demoCodePacthNode.GetAttribute("Value");
                }

                BodyInfoList.Add(bodyInformation);
            }

            // Sort Body order according to Order.xml
            SortBodyOrder(bodyListSearchPath);
            return true;
        }

        /// <summary>
        /// Puts the bodies named in Order.xml first, in that file's order. Names that match no
        /// loaded body are ignored.
        /// </summary>
        private static void SortBodyOrder(string bodyListSearchPath)
        {
            var orderFile = Path.Combine(bodyListSearchPath, "Order.xml");
            if (!File.Exists(orderFile))
            {
                // If "Order.xml" not exist, do not sort and return here.
                return;
            }

            var xmlFile = new XmlDocument();
            xmlFile.Load(orderFile);

            if (xmlFile.DocumentElement == null)
            {
                // If XML file is null, do not sort and return here.
                return;
            }

            var sortListNode = xmlFile.DocumentElement["SortList"];
            if (sortListNode == null)
            {
                // If the element is null, do not sort and return here.
                return;
            }

            var sortList = new List<string>();
            // If SortList has no child elements, the list keeps its folder order.
            foreach (var node in ChildElements(sortListNode))
            {
                sortList.Add(node.GetAttribute("Value"));
            }

            // Sort body list according to Order.xml
            var tempBodyInfoList = new List<BodyInformation>();
            foreach (var bodyName in sortList)
            {
                var info = BodyInfoList.Find(b => b.BodyName == bodyName);
                if (info != null)
                {
                    tempBodyInfoList.Add(info);
                }
            }
            // Bodies that Order.xml does not name follow in folder order
            tempBodyInfoList.AddRange(BodyInfoList.Except(tempBodyInfoList));

            // Replace the original body list with sorted body list
            BodyInfoList.Clear();
            BodyInfoList.AddRange(tempBodyInfoList);
        }

        /// <summary>
        ///     Get child elements of a XmlElement as an enumerable set.
        /// </summary>
        /// <param name="parentElement">Supply a valid XmlElement.</param>
        /// <returns>Child elements of 'parentElement' argument.</returns>
        private static IEnumerable<XmlElement> ChildElements(XmlElement parentElement)
        {
            if (parentElement == null)
            {
                return null;
            }

            return parentElement.ChildNodes.OfType<XmlElement>();
        }

        #endregion
    }
}
