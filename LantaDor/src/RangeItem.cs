/*
 * RangeItem pairs an index with a value and shows "Auto" when the index is 0 or below. Otherwise
 * it shows the value through CoTypeString.ToEngineeringNotation with unit argument "A".
 * RangeItemSet fills a list of six such items: index 0 is the Auto entry, and indexes 1 to 5 step
 * down by decades from 1.0 to 0.0001.
 */
#region 사용 네임스페이스

using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

using WbcsData;
using CommonLib;

#endregion

namespace LantaDor
{
  [Serializable]
  public class RangeItem
  {
    public int Index { get; set; }
    public double Value { get; set; }

    public RangeItem(int index, double value)
    {
      Index = index;
      Value = value;
    }

    public override string ToString()
    {
      string rngstr = "Auto";

      if (Index > 0)
      {
        rngstr = CoTypeString.ToEngineeringNotation(Value, "", "A", 0);
      }

      return rngstr;
    }
  }

  [Serializable]
  public class RangeItemSet
  {
    public List<RangeItem> RangeItemList { get; set; }

    public RangeItemSet()
    {
      RangeItemList = new List<RangeItem>();
      RangeItemList.Add(new RangeItem(0, 0.0));
      RangeItemList.Add(new RangeItem(1, 1.0));
      RangeItemList.Add(new RangeItem(2, 0.1));
      RangeItemList.Add(new RangeItem(3, 0.01));
      RangeItemList.Add(new RangeItem(4, 0.001));
      RangeItemList.Add(new RangeItem(5, 0.0001));
    }
  }
}
