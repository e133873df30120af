/*
 * Describes one car make and model as an asset: body and component options with rarities,
 * suspension and rarity allowances, points limits and shop category. GetBodyIndex and
 * GetComponentIndexString pack the rarities present into bit masks. GetCustomData combines those
 * masks with per-entry rarity characters into a JSON object. ExportToPlayfab writes a catalog item
 * whose CustomData is that JSON escaped as a string. ToJSString and GetPermissions give a shorter
 * object-literal form.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class CarMakeAndModel : ScriptableObject
{
    public enum ShopCategory
    {
        Compact = 0,
        Sedan,
        Utility,
        OldSchool,
        Sports,
        Disallow,
        
        /// <summary>
        /// First and Last alias Compact and Disallow, marking the ends of the numeric range 0 to 5.
        /// </summary>
        First = Compact,
        Last = Disallow,
    }

    [Header("Properties")]
    public string m_chassis;
    public string m_localisationName;
    public int m_points;
    public Sprite m_brandLogo;
    public InventoryManager.ComponentRarity m_rarity;
    //Ignores a component and makes sure it won't be exported.
    public bool m_ignoreAndDontUpload;
    public string m_audioKey;
    public bool m_allowSpecial;
    public bool m_allowRare;
    public bool m_allowLegendary;

    [Header("Shop category")]
    public ShopCategory m_shopCategory;

    [Header("Components")]
    public List<ComponentItem> m_bodyData;
    /// <summary>
    /// Each list becomes one quoted character string in Components and one number in
    /// ComponentIndex, in list order.
    /// </summary>
    public List<ComponentList> m_components;

    /// <summary>
    /// Each flag adds a letter after the fixed N in the exported Suspension string; both true gives
    /// NLR.
    /// </summary>
    public bool m_allowLowered = true;
    public bool m_allowRaised = true;

    //100 by default.
    public int m_weighting = 100;

    [Header("Rarities")]
    public bool m_allowCommon = true;

    //set these to something less than 0 if they don't want to be used.
    public int m_minPoints = -1;
    public int m_maxPoints = -1;

    [System.Serializable]
    public class ComponentItem
    {
        public string m_path;
        public InventoryManager.ComponentRarity m_rarity;
    }

    public class CarComponent
    {
        // the order of m_components
        public enum ComponentType
        {
            FrontLight,
            Spoiler,
            Chassis,
            Exhaust,
        }
    }

    [System.Serializable]
    public class ComponentList
    {
        public bool m_required;
        public List<ComponentItem> m_components;
    }

    /// <summary>
    /// Builds a bit mask of the rarities present among the bodies: Common is bit 0, Special bit 1,
    /// Rare bit 2. Other rarities add nothing, and repeats set the same bit. Example: bodies
    /// Common, Common, Rare give 1 | 4 = 5; an empty list gives 0.
    /// </summary>
    private int GetBodyIndex()
    {
        int bodyValue = 0;

        foreach (ComponentItem item in m_bodyData)
        {
            switch (item.m_rarity)
            {
                case InventoryManager.ComponentRarity.Common:
                    {
                        bodyValue |= 1 << 0;

                        break;
                    }
                case InventoryManager.ComponentRarity.Special:
                    {
                        bodyValue |= 1 << 1;

                        break;
                    }
                case InventoryManager.ComponentRarity.Rare:
                    {
                        bodyValue |= 1 << 2;

                        break;
                    }
            }
        }

        return bodyValue;
    }

    /// <summary>
    /// Writes one number per component list into a bracketed, comma-separated list. Bit 0 marks a
    /// list that isn't required, and Common, Special and Rare set bits 1, 2 and 3. Example: an
    /// optional list with Common and Special items gives 1 + 2 + 4 = 7, and a required Rare-only
    /// list gives 8, so the result is [7,8]. No lists give [].
    /// </summary>
    private string GetComponentIndexString()
    {
        string indexString = "[";

        for (int i = 0; i < m_components.Count; ++i)
        {
            if (i != 0)
            {
                indexString += ",";
            }

            int componentValue = 0;

            if(!m_components[i].m_required)
            {
                //extra 1 reserved for whether a component can be unselected.
                componentValue |= 1 << 0;
            }

            foreach (ComponentItem item in m_components[i].m_components)
            {
                //move by 1... 0 is reserved for a component required... 1 for whether a required component can be unselected
                switch (item.m_rarity)
                {
                    case InventoryManager.ComponentRarity.Common:
                        {
                            componentValue |= 1 << 1;

                            break;
                        }
                    case InventoryManager.ComponentRarity.Special:
                        {
                            componentValue |= 1 << 2;

                            break;
                        }
                    case InventoryManager.ComponentRarity.Rare:
                        {
                            componentValue |= 1 << 3;

                            break;
                        }
                }
            }

            indexString += componentValue.ToString();
        }

        indexString += "]";

        return indexString;
    }

    /// <summary>
    /// Assembles the JSON object by string concatenation. Its fields are Body, Components,
    /// BodyIndex, ComponentIndex, Points, MinPts, MaxPts, Suspension, the ShopCategory enum name
    /// and the rarity letters.
    /// </summary>
    private string GetCustomData(bool stringize)
    {
        string bodyIndex = string.Empty;
        for (int i = 0; i < m_bodyData.Count; ++i)
        {
            bodyIndex += InventoryManager.RarityToChar(m_bodyData[i].m_rarity);
        }

        string componentIndex = "\"Components\":[";
        for (int i = 0; i < m_components.Count; ++i)
        {
            string componentData = string.Empty;

            if (i != 0)
            {
                componentData += ",";
            }

            componentData += "\"";
            for (int j = 0; j < m_components[i].m_components.Count; ++j)
            {
                componentData += InventoryManager.RarityToChar(m_components[i].m_components[j].m_rarity);
            }
            componentData += "\"";

            componentIndex += componentData;
        }
        componentIndex += "]";

        int numBodies = GetBodyIndex();

        string compIndexStr = GetComponentIndexString();

        string suspension = "N";

        if (m_allowLowered)
        {
            suspension += "L";
        }

        if (m_allowRaised)
        {
            suspension += "R";
        }

        string rarityPermissions = string.Empty;

        // Letters are added here in the order C, R, S, L, while GetPermissions uses C, S, R, L.
        if (m_allowCommon)
        {
            rarityPermissions += "C";
        }
        if (m_allowRare)
        {
            rarityPermissions += "R";
        }
        if (m_allowSpecial)
        {
            rarityPermissions += "S";
        }
        if (m_allowLegendary)
        {
            rarityPermissions += "L";
        }

        string fullData = "{\"Body\":\"" + bodyIndex + "\", " + componentIndex + ", \"BodyIndex\":" + numBodies.ToString() + ", \"ComponentIndex\":" + compIndexStr +
            ", \"Points\": " + m_points.ToString() +
            ", \"MinPts\":" + m_minPoints.ToString() + ", \"MaxPts\": " + m_maxPoints.ToString() + ", \"Suspension\": \"" + suspension + "\"" +
            ", \"ShopCategory\": \"" + m_shopCategory.ToString() + "\"" +
            ", \"Rarity\": \"" + rarityPermissions + "\""
            ;

        fullData += "}";

        // Every double quote gains a backslash, turning {"Body": into {\"Body\":, so the whole
        // object can be written as one string value.
        if (stringize)
        {
            //stringize as this is treated as a string.
            fullData = fullData.Replace("\"", "\\\"");
        }
        return fullData;
    }

    /// <summary>
    /// Writes this model as one catalog item object, indented by two tabs and closed with }, so
    /// that consecutive calls produce a comma-separated run of items, as PropCarMakeModelList's
    /// loop does. ItemId is CAR_ plus the asset name, and ItemClass is the rarity enum name.
    /// </summary>
    public void ExportToPlayfab(StreamWriter sr)
    {
        sr.WriteLine("\t\t{");
        sr.WriteJSONString("ItemId", "CAR_" + name);
        sr.WriteJSONString("ItemClass", m_rarity.ToString());

        sr.WriteJSONInt("CatalogVersion", 1);
        sr.WriteJSONString("DisplayName", name);

        //unused fields.
        sr.WriteJSONNull("Description");
        sr.WriteJSONNull("VirtualCurrencyPrices");
        sr.WriteJSONNull("RealCurrencyPrices");
        sr.WriteJSONNull("Tags");
        sr.WriteJSONNull("Consumable");
        sr.WriteJSONNull("Container");
        sr.WriteJSONNull("Bundle");

        sr.WriteJSONBool("CanBecomeCharacter", false);
        sr.WriteJSONBool("IsStackable", false);
        sr.WriteJSONBool("IsTradable", false);
        sr.WriteJSONNull("ItemImageUrl");
        sr.WriteJSONBool("IsLimitedEdition", false);
        sr.WriteJSONInt("InitialLimitedEditionCount", 0);

        //real data.
        string customData = GetCustomData(true);
        sr.WriteJSONString("CustomData", customData);

        sr.WriteLine("\t\t},");
    }

    /// <summary>
    /// Returns the allowed rarity letters in the order C, S, R, L. For example, Common and Rare
    /// allowed gives CR, and nothing allowed gives an empty string.
    /// </summary>
    public string GetPermissions()
    {
        string rarityPermissions = string.Empty;

        if (m_allowCommon)
        {
            rarityPermissions += "C";
        }

        if (m_allowSpecial)
        {
            rarityPermissions += "S";
        }

        if (m_allowRare)
        {
            rarityPermissions += "R";
        }

        if (m_allowLegendary)
        {
            rarityPermissions += "L";
        }

        return rarityPermissions;
    }

    /// <summary>
    /// Writes an object literal with unquoted keys, for example { BodyIndex: 5, ComponentIndex:
    /// [7,8], Points: 10, ... }. Unlike GetCustomData, it adds LocName and RarityPerms and writes
    /// MinPts and MaxPts as quoted strings.
    /// </summary>
    public string ToJSString()
    {
        string fullData = "{ BodyIndex: " + GetBodyIndex().ToString() + ", ComponentIndex: " + GetComponentIndexString() + ", Points: " + m_points.ToString();
        fullData += ", LocName: \"" + m_localisationName + "\"";
        fullData += ", RarityPerms: \"" + GetPermissions() + "\"";

        fullData += ", MinPts: \"" + m_minPoints.ToString() + "\"";
        fullData += ", MaxPts: \"" + m_maxPoints.ToString() + "\"";

        fullData += "}";
        return fullData;
    }
}
