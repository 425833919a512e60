/*
 * Copies ribbon panels, tabs and CTS data from a source customization section into a target one,
 * then rewrites ID references in the target. The panel and tab migrators receive the same UIDMap
 * dictionary that the rewrite steps read, with keys treated as source IDs and values as the target
 * IDs they match. After the three migrators run, the target's panel references and tab selectors
 * are rewritten from that map. Workspace ribbon references are rewritten separately by
 * UpdateWorkspaceRibbonRefIDs, which reads the same map.
 */
using Autodesk.AutoCAD.Customization;
using System;
using System.Collections.Generic;

using System.Collections.Specialized;
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ADMigrator
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    internal sealed class RibbonMigrator : AbstractCUIMigrator
    {
        private RibbonPanelMigrator PanelMigrator { get; set; }
        private RibbonTabMigrator TabMigrator { get; set; }
        private RibbonCTSMigrator CTSMigrator { get; set; }
        /// <summary>
        /// Starts empty; the panel and tab migrators hold the same instance, so any entries they
        /// add are seen by the rewrite methods here.
        /// </summary>
        private Dictionary<String, String> UIDMap { get; set; }

        public RibbonMigrator(CustomizationSection sourceCS, CustomizationSection targetCS)
            : base(sourceCS, targetCS)
        {
            UIDMap = new Dictionary<String, String>();
            PanelMigrator = new RibbonPanelMigrator(sourceCS, targetCS, UIDMap);
            TabMigrator = new RibbonTabMigrator(sourceCS, targetCS, UIDMap);
            CTSMigrator = new RibbonCTSMigrator(sourceCS, targetCS);
        }

        /// <summary>
        /// The reference rewrite runs last so the map holds every entry made by the other steps;
        /// the finally closes the Ribbon log section even when a step throws.
        /// </summary>
        public void Migrate()
        {
            try
            {
                this.LogHelper.LogStartSection(LogSection.Ribbon);
                PanelMigrator.Migrate();
                TabMigrator.Migrate();
                CTSMigrator.Migrate();
                UpdateRibbonRefIDs();
            }
            finally
            {
                this.LogHelper.LogEndSection();
            }
        }

        private void UpdateRibbonRefIDs()
        {
            //update the panel reference id
            foreach (RibbonTabSource sourceTab in TargetCS.MenuGroup.RibbonRoot.RibbonTabSources)
            {
                foreach (RibbonPanelSourceReference panelRef in sourceTab.Items)
                {
                    // Panel references whose ID is not in the map are left unchanged.
                    if (UIDMap.ContainsKey(panelRef.PanelId))
                    {
                        LogHelper.LogMessage("The source panel[{0}] matches target panel[{1}], so the panel reference is updated.", panelRef.PanelId, UIDMap[panelRef.PanelId]);
                        panelRef.PanelId = UIDMap[panelRef.PanelId];
                    }
                }
            }

            //Update the reference in tab selector
            foreach (RibbonTabSelector tabSelector in TargetCS.MenuGroup.RibbonRoot.RibbonTabSelectors)
            {
                // Matching IDs are gathered first and changed in a second loop, because removing
                // and appending while enumerating tabSelector.Tabs would alter the collection
                // being iterated.
                StringCollection mappedTabIds = new StringCollection();
                foreach (String tabId in tabSelector.Tabs)
                {
                    if (UIDMap.ContainsKey(tabId))
                        mappedTabIds.Add(tabId);
                }

                //update the selector
                foreach (String tabId in mappedTabIds)
                {
                    // Remove then Append moves each mapped tab to the end of the selector: tabs A,
                    // B, C with B mapped to X become A, C, X.
                    tabSelector.Remove(tabId);
                    tabSelector.Append(UIDMap[tabId]);
                    LogHelper.LogMessage("The source tab[{0}] matches target tab[{1}], so the tab reference was updated.", tabId, UIDMap[tabId]);
                }

            }

            return;
        }

        /// <summary>
        /// A null root or tab list means there is nothing to update. Otherwise, each tab reference
        /// and each of its panel references is rewritten in place from UIDMap, so this only has an
        /// effect after Migrate has run.
        /// </summary>
        public void UpdateWorkspaceRibbonRefIDs(WSRibbonRoot wSRibbonRoot)
        {
            if (wSRibbonRoot == null || wSRibbonRoot.WorkspaceTabs == null)
                return;

            foreach (WSRibbonTabSourceReference tabRef in wSRibbonRoot.WorkspaceTabs)
            {
                if (UIDMap.ContainsKey(tabRef.TabId))
                {
                    LogHelper.LogMessage("The source tab[{0}] matches target tab[{1}], so the tab reference is updated.", tabRef.TabId, UIDMap[tabRef.TabId]);
                    tabRef.TabId = UIDMap[tabRef.TabId];
                }

                // Panel references are checked even when the tab's own ID was not mapped.
                foreach (WSRibbonPanelSourceReference panelRef in tabRef.Panels)
                {
                    if (UIDMap.ContainsKey(panelRef.PanelId))
                    {
                        LogHelper.LogMessage("The source panel[{0}] matches target panel[{1}], so the panel reference is updated.", panelRef.PanelId, UIDMap[panelRef.PanelId]);
                        panelRef.PanelId = UIDMap[panelRef.PanelId];
                    }
                }
            }
        }
    }
}
