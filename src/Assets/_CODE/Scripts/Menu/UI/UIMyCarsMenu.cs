using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Garage list that shows one button per owned car, fills the remaining car slots with empty slots,
/// and lets cars be reordered.
/// </summary>
public class UIMyCarsMenu : MonoBehaviour
{
    [SerializeField]
    private UICarListButton m_carListButton;
    [SerializeField]
    private GameObject m_editButton;
    [SerializeField]
    private GameObject m_saveButton;
    [SerializeField]
    private UIEmptyCarSlot m_emptySlot;
    [SerializeField]
    private GameObject m_unlock;

    private List<UICarListButton> m_buttons = new List<UICarListButton>();

    private List<UIEmptyCarSlot> m_emptySlots = new List<UIEmptyCarSlot>();

    public List<CarInstanceDefinition> m_carList = new List<CarInstanceDefinition>();

    private void OnEnable()
    {
        // The templates stay hidden and only their clones are shown.
        m_carListButton.gameObject.SetActive(false);
        m_emptySlot.gameObject.SetActive(false);
        //clear out all cars first
        foreach (UICarListButton c in m_buttons)
        {
            // Destroy is deferred to the end of the frame, so the lists are cleared separately
            // below.
            Destroy(c.gameObject);
        }
        foreach (UIEmptyCarSlot e in m_emptySlots)
        {
            Destroy(e.gameObject);
        }
        m_buttons.Clear();
        m_carList.Clear();
        m_emptySlots.Clear();

        if (Bootstrap.Instance == null)
        {
            return;
        }

        //get the cars
        m_carList = new List<CarInstanceDefinition>(Bootstrap.Instance.InventoryManager.CarList);
        // Cars are sorted by their stored index and then renumbered 0 to n-1, which closes gaps.
        // OrderBy is stable, so cars with equal indices keep the inventory order.
        m_carList = m_carList.OrderBy(x => x.m_garageIndex).ToList();
        //go through all the cars
        for (int i = 0; i < m_carList.Count; ++i)
        {
            //give it its garage index
            m_carList[i].m_garageIndex = i;

            //create the gameobject
            UICarListButton newCarListButton = Instantiate(m_carListButton, m_carListButton.transform.parent, false);
            //if the current car is this cars index
            bool isCurrentCar = false;
            // The current car is found by comparing references.
            if (m_carList[i] == Bootstrap.Instance.InventoryManager.CurrentCar)
            {
                //set us as the current active car
                isCurrentCar = true;
            }
            //set up the button
            newCarListButton.SetUpButton(m_carList[i], isCurrentCar, i);
            //make the button active
            newCarListButton.gameObject.SetActive(true);
            //add it to the buttons list
            m_buttons.Add(newCarListButton);
        }

        // Empty slots fill up to CarSlots and are numbered from 1 after the last car. Example: 3
        // cars and 5 slots give slots 4 and 5.
        if (m_carList.Count < Bootstrap.Instance.InventoryManager.CarSlots)
        {
            //add the locked cars
            for (int i = 0; i < (Bootstrap.Instance.InventoryManager.CarSlots - m_carList.Count); ++i)
            {
                UIEmptyCarSlot newEmptySlot = Instantiate(m_emptySlot, m_emptySlot.transform.parent, false);
                newEmptySlot.SetSlotNumber(m_carList.Count + i + 1);
                newEmptySlot.gameObject.SetActive(true);
                m_emptySlots.Add(newEmptySlot);
            }
        }

        // The menu always opens out of edit mode.
        SaveEdits();
    }


    public void EnableEdit()
    {
        foreach (UICarListButton uibutton in m_buttons)
        {
            uibutton.EnableSwitch();
        }
        m_editButton.SetActive(false);
        m_saveButton.SetActive(true);
    }

    public void SaveEdits()
    {
        foreach (UICarListButton uibutton in m_buttons)
        {
            uibutton.DisableSwitch();
        }
        m_editButton.SetActive(true);
        m_saveButton.SetActive(false);
    }

    public bool SwitchUp(CarInstanceDefinition cid)
    {
        //if this car is at the front of the list, can't switch it up
        if (m_carList.IndexOf(cid) <= 0)
        {
            // A car that is not in the list gives -1, so it also returns false here.
            return false;
        }

        //swap this cars index with the one infront of it
        m_carList[m_carList.IndexOf(cid)].m_garageIndex--;
        // Swapping by increment and decrement needs consecutive indices, which OnEnable
        // guarantees. IndexOf still finds the old position here because the list is only re-sorted
        // afterwards.
        m_carList[m_carList.IndexOf(cid) - 1].m_garageIndex++;

        //resort the list
        m_carList = m_carList.OrderBy(x => x.m_garageIndex).ToList();

        return true;
    }

    public bool SwitchDown(CarInstanceDefinition cid)
    {
        //if this car is at the end of the list, can't switch it down
        if (m_carList.IndexOf(cid) >= m_carList.Count - 1)
        {
            // The last car cannot move down.
            return false;
        }

        //swap this cars index with the one behind it
        m_carList[m_carList.IndexOf(cid)].m_garageIndex++;
        m_carList[m_carList.IndexOf(cid) + 1].m_garageIndex--;

        //resort the list
        m_carList = m_carList.OrderBy(x => x.m_garageIndex).ToList();

        return true;
    }

    //public function to return the garage index for a given car
    public int GetGarageIndex(CarInstanceDefinition cid)
    {
        // cid must be in m_carList, otherwise the index is -1 and this throws.
        return m_carList[m_carList.IndexOf(cid)].m_garageIndex;
    }

    public void SaveCarOrder()
    {
        Bootstrap.Instance.InventoryManager.UploadChangedGarageIndices();
    }
}
