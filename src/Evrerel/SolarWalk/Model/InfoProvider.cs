using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Sky.Atlas;
using UnityEngine;

namespace Evrerel.SolarWalk {
    // The model behind the info panel: which object is shown (a stack, so an object opened from
    // another one goes back to it), which of its items exist, and their texts, figures,
    // infographics, missions, events and gallery. Texts come from the "info" localization table:
    // geninfo_<tag>, interior_<tag>, myth_<tag>, mythlink_<tag>, wiki_<tag>, fact_<id>_<n>.
    public class InfoProvider {
        public delegate void OnInfoItemOpenDelegate(string itemName);

        private static InfoProvider instance;

        public static InfoProvider Instance {
            get {
                if (instance == null)
                    instance = new InfoProvider();
                return instance;
            }
        }

        // Mode without the "Menu" prefix ("Interior", "Figures"...) and the object shown.
        public static event Action<string, IInfoObject> OnInfoModeChanged;

        public event Action ShowPanelOnCameraAnimationDone;
        public event Action PopulateGallery;
        public event Action StoreSelected;

        private static readonly string[] Items = { "Object", "GenInfo", "Figures", "Infographics", "Interior", "Atlas", "Missions", "Gallery", "Calendar", "Myth", "Wiki" };
        private static readonly string[] FreeItems = { "Object", "GenInfo", "Figures", "Infographics" };

        private readonly List<SkyObject> objects = new List<SkyObject>();
        private int factIndex;
        private string[] facts = new string[0];

        public List<string> availableItems = new List<string>();
        // The open item with its "Menu" prefix ("MenuInterior"); null when none.
        public string InfoMode;
        public string Tag;
        public string Title;
        public string GalleryTag;
        public double Radius;   // km
        public bool Allowed3D;
        public bool ShowInfoButton;
        public string InfoButtonCaption;
        public bool FactsAvailable;
        // The rate stars show from the third launch until the user rates or closes them.
        public bool RateAvailable {
            get { return RunApplication.Count >= 3 && !PlayerPrefs.HasKey("RateValue"); }
        }
        public bool HasImagesInInfographics;
        public bool CameraAnimationProcessing;
        public float infoCameraLastActionTime;
        public string generalInfoBody;
        public string interiorBody;
        public string mythBody;
        public string mythLink;
        public string wikiUrlString;
        public List<string> figuresKeys = new List<string>();
        public List<string> figuresValues = new List<string>();
        public IList<InfographicsItemInfo> infographicsItemsInfo = new List<InfographicsItemInfo>();
        public IList<CalendarEvent> calendarEvents = new List<CalendarEvent>();
        public List<MissionData> objectMissions = new List<MissionData>();
        public CalendarImageProvider infoGalleryProvider = new CalendarImageProvider(GalleryProvider.Instance);

        private SkyObject Current {
            get { return objects.Count > 0 ? objects[objects.Count - 1] : null; }
        }

        // The object the panel shows: the top of the stack, or the selected one when info opened from the top bar.
        private SkyObject Shown {
            get { return Current != null ? Current : SkyCoreBase.SelectedObject; }
        }

        // The panel gets the callback that opens an item ("MenuInterior") or, with null, closes it.
        public void Init(out OnInfoItemOpenDelegate onOpen) {
            onOpen = OpenItem;
        }

        private void OpenItem(string itemName) {
            InfoMode = itemName;
            // The sky is in info mode while the panel shows an item of the object.
            InfoState.isInfoMode = itemName != null;
            if (OnInfoModeChanged != null)
                OnInfoModeChanged(itemName != null && itemName.StartsWith("Menu") ? itemName.Substring(4) : itemName, Shown as IInfoObject);
        }

        // Shows the selected object in the info panel.
        public void AddInfoObject() {
            SkyObject selected = SkyCoreBase.SelectedObject;
            if (selected == null)
                return;
            InfoState.prevSkyObject = InfoState.skyObject;
            objects.Remove(selected);
            objects.Add(selected);
            InfoState.skyObject = selected;
            InfoState.isInfoMode = true;
            InfoState.infoFade = 0.0f;
            InfoState.FlyProgress = 1.0f;
            infoCameraLastActionTime = Time.realtimeSinceStartup;
            InfoMode = null;
            UpdateData(true);
            CameraAnimationProcessing = false;
            if (ShowPanelOnCameraAnimationDone != null)
                ShowPanelOnCameraAnimationDone();
        }

        // Goes back to the object shown before; false when none is left and the panel closes.
        public bool RemoveInfoObject() {
            if (objects.Count > 0)
                objects.RemoveAt(objects.Count - 1);
            InfoState.prevSkyObject = InfoState.skyObject;
            InfoState.skyObject = Current;
            InfoMode = null;
            if (Current != null) {
                UpdateData(true);
                return true;
            }
            InfoState.isInfoMode = false;
            InfoState.infoFade = 1.0f;
            return false;
        }

        // Reads everything the panel shows of the current object; full also rebuilds the lists
        // that do not change with time (texts, missions, events, facts).
        public void UpdateData(bool full) {
            SkyObject obj = Shown;
            IInfoObject info = obj as IInfoObject;
            if (obj == null)
                return;

            ICollection<InfographicsItemInfo> items = InfographicsProvider.GetInfographicsItems(info);
            infographicsItemsInfo = items != null ? items.ToList() : new List<InfographicsItemInfo>();
            HasImagesInInfographics = infographicsItemsInfo.Any(x => x.Type == InfographicsItemType.Image);
            figuresKeys = new List<string>();
            figuresValues = new List<string>();
            // The figures are the values of the object's own figures kind (Info/Infographics/<kind>.json).
            foreach (InfographicsItemInfo item in InfographicsProvider.GetInfographicsItems(info, true) ?? new InfographicsItemInfo[0]) {
                if (!string.IsNullOrEmpty(item.LocalizedValue)) {
                    figuresKeys.Add(item.LocalizedName);
                    figuresValues.Add(item.LocalizedValue);
                }
            }
            if (!full)
                return;

            Tag = obj.tag;
            Title = obj.Title;
            GalleryTag = info != null ? info.galleryTag : obj.tag;
            Allowed3D = info != null && info.Allowed3D;
            SolarObject solar = obj as SolarObject;
            Radius = solar != null ? solar.baseObject.Radius * Evrerel.Astronomy.AstroConstants.EarthRadiusKM : 0;
            generalInfoBody = Text("geninfo_" + Tag);
            interiorBody = Text("interior_" + Tag);
            mythBody = Text("myth_" + Tag);
            mythLink = Text("mythlink_" + Tag);
            wikiUrlString = Text("wiki_" + Tag);
            ShowInfoButton = false;
            InfoButtonCaption = null;
            objectMissions = MissionDataProvider.Instance.GetMissionsForObject(obj);
            calendarEvents = info != null ? CalendarProvider.Instance.GetEvents(info) : new List<CalendarEvent>();

            List<string> found = new List<string>();
            if (info != null) {
                foreach (string id in info.GetFactsIdentifiers()) {
                    for (int n = 1; ; n++) {
                        string fact = Text("fact_" + id + "_" + n);
                        if (fact == null)
                            break;
                        found.Add(fact);
                    }
                }
            }
            facts = found.ToArray();
            factIndex = 0;
            FactsAvailable = facts.Length > 0;

            availableItems = Items.Where(x => IsAvailable(x, obj, info)).ToList();
            // The gallery's index comes from the server; the panel fills its list once it is here.
            string galleryTag = GalleryTag;
            infoGalleryProvider.MediaListByObjectTag(galleryTag, list => {
                if (PopulateGallery != null && galleryTag == GalleryTag)
                    PopulateGallery();
            });
        }

        private bool IsAvailable(string item, SkyObject obj, IInfoObject info) {
            switch (item) {
                case "Object": return true;
                case "GenInfo": return generalInfoBody != null;
                case "Figures": return figuresKeys.Count > 0;
                case "Infographics": return infographicsItemsInfo.Count > 0;
                case "Interior": return IsInteriorAvailable();
                case "Atlas": return info != null && info.AtlasAvailability;
                case "Missions": return objectMissions.Count > 0;
                case "Gallery": return GalleryTag != null && infoGalleryProvider.MediaListByObjectTag(GalleryTag) != null;
                case "Calendar": return calendarEvents.Count > 0;
                case "Myth": return mythBody != null;
                case "Wiki": return wikiUrlString != null;
            }
            return false;
        }

        // The localized text of key in the "info" table, or null when there is none.
        private static string Text(string key) {
            string text = Localization.Localize(key, "info");
            return text != key ? text : null;
        }

        // The next fact, round and round.
        public string GetFact() {
            if (facts.Length == 0)
                return null;
            string fact = facts[factIndex % facts.Length];
            factIndex++;
            return fact;
        }

        public bool IsInteriorAvailable() {
            SolarObject solar = Shown as SolarObject;
            return solar != null && ObjectsDB.GetInteriorObjectsBySolarObject(solar).Count > 0;
        }

        public bool ObjectLocked() {
            return Shown.IsLocked() || FreeManager.IsObjectLocked(Shown);
        }

        // Items past the free ones need the premium access.
        public bool ItemLocked(string item) {
            if (ObjectLocked())
                return true;
            if (FreeItems.Contains(item))
                return false;
            return Unlocker.PremiumAccessEnabled != null && !Unlocker.PremiumAccessEnabled();
        }

        // A locked item or fact was tapped.
        public void OpenStore() {
            if (StoreSelected != null)
                StoreSelected();
        }

        public string LocalizeItem(string item) {
            return Localization.Localize(item);
        }

        // A feature picked in the atlas: the camera, at its distance, turns to face the feature's
        // place on the body as the body is turned now; the info stays in the atlas.
        public void AtlasItemSelected(FeatureData feature) {
            Vector3D place = ((SolarObject)Shown).baseObject.GetLocalRotation(TimeManager.Instance.JD) * (Vector3D)feature.loc;
            SkyCore.skyViewer.cameraManager.FixCamera(null, QuaternionD.LookRotation(-place, SkyCore.skyViewer.Up));
        }

        // A mission picked in the missions list: select it at a time when it flies.
        public void MissionItemSelected(MissionData mission) {
            SkyObject obj = mission.type == "Satellite"
                ? Objects.Instance.satellitesObj.Find(x => x.id == mission.noradID)
                : (SkyObject)Objects.Instance.FindMissionById(mission.id);
            if (obj == null) {
                if (StoreSelected != null && Unlocker.PremiumAccessEnabled != null && !Unlocker.PremiumAccessEnabled())
                    StoreSelected();
                return;
            }
            // The time the craft flies at this body, as the search's list of the body's craft has it
            // (none found is the default, SelectTime.Nothing).
            SelectTime time = SkyCore.solar.GetMissions((SolarObject)Shown).Where(x => x.Mission == obj).Select(x => x.SelectTime).FirstOrDefault();
            SkyCore.selection.SelectObjectFromSearch(obj, time);
        }
    }
}
