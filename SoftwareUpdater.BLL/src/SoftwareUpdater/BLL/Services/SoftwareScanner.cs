/*
 * Builds the list of installed applications by running system_profiler for SPApplicationsDataType
 * as XML and walking the property-list result. Each app dictionary becomes a Software whose name,
 * path, version, info, source and signature come from key and value pairs, and the source decides
 * the SoftwareType. Apps without an .icns file under Contents/Resources, and apps matched by
 * IsDalrotiaProduct, are left out. The rest are sorted by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SoftwareUpdater.Models.Entities;
using SoftwareUpdater.Models.Enums;
using SoftwareUpdater.Models.Interfaces;

namespace SoftwareUpdater.BLL.Services
{
    public class SoftwareScanner : ISoftwareScanner
    {
        private readonly ISoftwareUpdaterLogger _logger;
        private readonly ITerminal _terminal;

        /// <summary>
        /// Tracks which field the next value element belongs to; None means the last key was one
        /// the parser ignores.
        /// </summary>
        internal enum SoftwareProperty { None, Name, Version, Info, Path, Type, Sign };

        public SoftwareScanner(ITerminal terminal, ISoftwareUpdaterLogger logger)
        {
            _logger = logger;
            _terminal = terminal;
        }

        /// <summary>
        /// Each scan takes a new session id so that its log lines can be grouped.
        /// </summary>
        public List<Software> Scan()
        {
            string sessionId = _logger.GetNextSessionId();

            _logger.Info(sessionId, "Scanning Installed Software...");

            var xmlResult = GetXmlSoftwareList(sessionId);

            var installedSoftware = ExtractSoftwareListFromXml(xmlResult).OrderBy(sw => sw.Name).ToList();

            _logger.Info(sessionId, "Installed Software Count = " + installedSoftware.Count);

            return installedSoftware;
        }

        private string GetXmlSoftwareList(string sessionId)
        {
            return _terminal.ExecuteCommand("system_profiler", "SPApplicationsDataType -xml", false, sessionId, false, false).StandardOutput;
        }

        /// <summary>
        /// Matching is exact and case-sensitive: only "apple" and "mac_app_store" get their own
        /// types, and any other source value is treated as third-party.
        /// </summary>
        private SoftwareType GetSoftwareType(string obtainedFrom)
        {
            if (obtainedFrom.Equals("apple"))
            {
                return SoftwareType.BuiltInSoftware;
            }
            else if (obtainedFrom.Equals("mac_app_store"))
            {
                return SoftwareType.AppStoreSoftware;
            }
            else
            {
                return SoftwareType.ThirdPartySoftware;
            }
        }

        /// <summary>
        /// A case-insensitive substring test on name, signature text and path; the parser starts
        /// SignatureInfo as an empty string, so it is not null here.
        /// </summary>
        private bool IsDalrotiaProduct(Software soft)
        {
            if (soft.Name.ToLower().Contains("dalrotia") || soft.SignatureInfo.ToLower().Contains("dalrotia") || soft.Path.ToLower().Contains("dalrotia"))
            {
                return true;
            }

            return false;
        }

        private List<Software> ExtractSoftwareListFromXml(string xmlSoftwareList)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the DOCTYPE in the property-list output is not fetched while
            // loading.
            doc.XmlResolver = null;
            doc.LoadXml(xmlSoftwareList);

            // The root holds an array of dicts; within a dict, the key "_items" is followed by the
            // array of per-app dicts that is parsed below.
            XmlNodeList nodes = doc.DocumentElement.SelectNodes("array/dict/key");

            List<Software> installedSoftware = new List<Software>();

            foreach (XmlNode node in nodes)
            {
                if (node.InnerText == "_items")
                {
                    XmlNode apps = node.NextSibling;

                    foreach (XmlNode app in apps)
                    {
                        var software = new Software { SoftwareType = SoftwareType.None, SignatureInfo = string.Empty };
                        // Starting at Name means a string element that comes before any key is
                        // taken as the name.
                        SoftwareProperty currentProperty = SoftwareProperty.Name;

                        foreach (XmlNode aux in app.ChildNodes)
                        {
                            if (aux.Name == "key")
                            {
                                // A key only chooses the target field; each continue moves on to
                                // the next child node.
                                switch (aux.InnerText)
                                {
                                    case "_name":
                                        currentProperty = SoftwareProperty.Name;
                                        continue;
                                    case "path":
                                        currentProperty = SoftwareProperty.Path;
                                        continue;
                                    case "version":
                                        currentProperty = SoftwareProperty.Version;
                                        continue;
                                    case "info":
                                        currentProperty = SoftwareProperty.Info;
                                        continue;
                                    case "obtained_from":
                                        currentProperty = SoftwareProperty.Type;
                                        continue;
                                    case "signed_by":
                                        currentProperty = SoftwareProperty.Sign;
                                        continue;
                                    default:
                                        currentProperty = SoftwareProperty.None;
                                        continue;
                                }
                            }
                            else
                            {
                                // Only string values are stored. Other value types after a known
                                // key, such as dates, are skipped, except the signature array
                                // handled below.
                                if (currentProperty != SoftwareProperty.None && aux.Name == "string")
                                {
                                    switch (currentProperty)
                                    {
                                        case SoftwareProperty.Name:
                                            software.Name = aux.InnerText;
                                            continue;
                                        case SoftwareProperty.Path:
                                            software.Path = aux.InnerText;
                                            continue;
                                        case SoftwareProperty.Version:
                                            software.Version = aux.InnerText;
                                            continue;
                                        case SoftwareProperty.Type:
                                            software.SoftwareType = GetSoftwareType(aux.InnerText);
                                            continue;
                                        case SoftwareProperty.Sign:
                                            software.SignatureInfo = aux.InnerText;
                                            continue;
                                        case SoftwareProperty.Info:
                                            software.Info = aux.InnerText;
                                            continue;
                                    }

                                }
                                else if (currentProperty == SoftwareProperty.Sign && aux.Name == "array")
                                {
                                    // signed_by holds an array whose InnerText joins its child
                                    // strings with no separator; a newline is then appended after
                                    // it.
                                    software.SignatureInfo += aux.InnerText + "\n";
                                }
                            }

                        }
                       
                        // The icon path also acts as the filter, because an entry with no icon
                        // file is never added.
                        software.LogoUrl = GetLogoUrl(software.Path);

                        if (software.LogoUrl != null && !IsDalrotiaProduct(software))
                        {
                            installedSoftware.Add(software);
                        }
                    }
                }
            }

            return installedSoftware;
        }

        private string GetLogoUrl(string softwarePath)
        {
            var icnsRoot = Path.Combine(softwarePath, "Contents/Resources/");
            if (Directory.Exists(icnsRoot))
            {
                // Takes the first .icns file, ignoring case, in the order that Directory.GetFiles
                // returns. That order is not sorted, so with several icons the chosen one is not
                // fixed.
                var logo = Directory.GetFiles(icnsRoot).ToList().Find(f => f.EndsWith(".icns", StringComparison.InvariantCultureIgnoreCase));
                if (logo != null)
                {
                    return logo;
                }
            }

            return null;
        }

    }
}
