/*
 * Holds one WeaponListItem per child slot of this transform and records which weapon index each
 * slot holds. Init must run before any other call. It loads one item per child and orders the
 * items by the numeric name of their slot. UseWeaponItem marks a slot as occupied. RefreshWeapon,
 * EquipWeapon and HasNormalItem act only on occupied slots. Reset marks every slot empty and hides
 * it.
 */
using System.Linq;
using System.Collections.Generic;
using static Global;
using UnityEngine;

public class WeaponGroup : MonoBehaviour
{
    private List<Item> items = new List<Item>();

    public int ItemCount
    {
        get { return items.Count; }
    }

    public void Init()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject obj = Manager.Resource.LoadUiResource("UI/Weapon/WeaponItem", true);
            Transform child = transform.GetChild(i);
            obj.transform.parent = child;
            obj.name = child.name;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;

            WeaponListItem weaponItem = obj.gameObject.GetComponent<WeaponListItem>();
            weaponItem.GroupTrans = transform;
            items.Add(new Item(weaponItem));
        }

        // Every child name must parse as an integer, or int.Parse throws. Sorting by number puts
        // "10" after "2".
        items.Sort((item1, item2) => int.Parse(item1.WeaponItem.gameObject.name)
                  .CompareTo(int.Parse(item2.WeaponItem.gameObject.name)));
    }

    public void Reset()
    {
        foreach (Item item in items)
        {
            // WeaponIndex is kept. The IsEmpty flag alone makes the slot ignored.
            item.IsEmpty = true;
            item.WeaponItem.gameObject.SetActive(false);
        }
    }

    public WeaponListItem GetWeaponItemFromLoopIndex(int index)
    {
        // The index wraps around. With 5 items, index 7 maps to slot 2. With no items, the modulo
        // divides by zero.
        int loopIndex = index % items.Count;
        return items[loopIndex].WeaponItem;
    }

    public WeaponListItem GetWeaponItem(int index)
    {
        return items[index].WeaponItem;
    }

    public WeaponListItem GetMythWeaponItem(int index)
    {
        return items[index].WeaponItem;
    }

    public void UseWeaponItem(int itemIndex, int weaponIndex)
    {
        // This does not activate the slot's GameObject. The caller must show it.
        items[itemIndex].IsEmpty = false;
        items[itemIndex].WeaponIndex = weaponIndex;
    }

    public void RefreshWeapon(int weaponIndex)
    {
        foreach (Item item in items)
        {
            // If several occupied slots hold the same weapon index, each of them is refreshed.
            if (!item.IsEmpty && item.WeaponIndex == weaponIndex)
            {
                item.WeaponItem.RefreshWeapon(weaponIndex);
            }
        }
    }

    public void EquipWeapon(int weaponIndex)
    {
        foreach (Item item in items)
        {
            if (!item.IsEmpty && item.WeaponIndex == weaponIndex)
            {
                item.WeaponItem.SetMarkEquip();
            }
        }
    }

    public bool HasNormalItem()
    {
        // True when at least one occupied slot holds a weapon that WeaponUtil.IsMythArms does not
        // match.
        return items.Any(item => !item.IsEmpty && !WeaponUtil.IsMythArms(item.WeaponIndex));
    }

    private class Item
    {
        public WeaponListItem WeaponItem;
        public int WeaponIndex;
        public bool IsEmpty = true;

        public Item(WeaponListItem weaponItem)
        {
            WeaponItem = weaponItem;

            UIEventTrigger trigger = WeaponItem.GetComponent<UIEventTrigger>();
            if (trigger != null)
            {
                EventDelegate del = new EventDelegate();
                // "SelectItem" on the WeaponListItem is bound by name. The click hook is added
                // only if a UIEventTrigger is present.
                del.Set(weaponItem, "SelectItem");
                trigger.onClick.Add(del);
            }
        }
    }
}
