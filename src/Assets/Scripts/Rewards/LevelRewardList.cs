/*
 * Holds an array of level reward assets, plus a serializable pairing of a currency ID with an
 * amount.
 */
using System;
using UnityEngine;

public class LevelRewardList : ScriptableObject
{
    [System.Serializable]
    public class CurrencyRewards
    {
        public string m_currencyID;
        public int m_amount;
    }

    [SerializeField]
    public LevelRewardProperties[] m_majorUnlocks;
}
