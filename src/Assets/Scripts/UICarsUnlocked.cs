/*
 * Rebuilds a grid of brand logos every time the object is enabled. It copies the template
 * m_carLogo for each car definition, sorted by localisation name, and skips entries flagged
 * m_ignoreAndDontUpload. Cars the PlayfabManager reports as found get the unlocked material and a
 * white logo, and the rest get the locked material. The heading shows found over counted cars, and
 * that fraction is kept in m_completionRatio.
 */
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UICarsUnlocked : MonoBehaviour
{
    List<GameObject> m_cars = new List<GameObject>();

    [SerializeField]
    PropCarMakeModelList m_makeList;

    [SerializeField]
    GameObject m_carLogo;

    [SerializeField]
    Material m_lockedMaterial;

    [SerializeField]
    Material m_unlockedMaterial;

    [SerializeField]
    Text m_heading;

    public float m_completionRatio = 0.0f;


    private void OnEnable()
    {
        // The template stays hidden, and each copy is activated on its own further down.
        m_carLogo.SetActive(false);
        // Copies from the last enable are destroyed first, so re-enabling never stacks duplicates.
        foreach(var cars in m_cars)
        {
            Destroy(cars);
        }
        m_cars.Clear();
        int count = 0;
        int ignoredCount = 0;

        // The list is copied into an array, and the sort runs on that array.
        CarMakeAndModel[] carLs = new CarMakeAndModel[m_makeList.m_carDefinitionList.Count];
        m_makeList.m_carDefinitionList.CopyTo(carLs);

        IEnumerable<CarMakeAndModel> sortedCars = carLs.OrderBy(w => w.m_localisationName);
        foreach (CarMakeAndModel carModel in sortedCars )
        {
            if (!carModel.m_ignoreAndDontUpload)
            { 
                GameObject go = Instantiate(m_carLogo, m_carLogo.transform.parent, false);
                // The template's first child holds the brand logo image.
                go.transform.GetChild(0).GetComponent<Image>().sprite = carModel.m_brandLogo;
                // The lookup is keyed by the asset name, not by the localisation name.
                if (Bootstrap.Instance.PlayfabManager.HasFoundCar(carModel.name))
                {
                    go.GetComponent<Image>().material = m_unlockedMaterial;
                    go.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                    count++;
                }
                else
                { 
                    go.GetComponent<Image>().material = m_lockedMaterial;
                }
                go.SetActive(true);
                m_cars.Add(go);
            }
            else
            {
                ignoredCount++;
            }
        }
        

        // The localised format receives the found count and the total without ignored cars.
        m_heading.text = string.Format(ScriptLocalization.Get("Cars Unlocked Count"), count.ToString(), (m_makeList.m_carDefinitionList.Count - ignoredCount).ToString());
        // With 10 definitions, 2 ignored and 4 found, the ratio is 4/8 = 0.5.
        m_completionRatio = (float)count/ (float)(m_makeList.m_carDefinitionList.Count - ignoredCount);
    }
}
