using System.Collections.Generic;

namespace WbcsData
{
    /// <summary>
    /// 프로그램 전역 설정
    /// </summary>
    public static class SIStatic
    {
        /// <summary>
        /// 채널별 Slot 설정 (Key: 채널)
        /// </summary>
        public static Dictionary<int, WbcsSlotCfg> SlotConfigDict = new Dictionary<int, WbcsSlotCfg>();

        /// <summary>
        /// 실시간 그래프에 표시하는 최근 Data 개수
        /// </summary>
        public static int displayGraphDataCount = 1000;
    }

    /// <summary>
    /// Slot(채널) 의 전류/전압 Range 설정
    /// </summary>
    public class WbcsSlotCfg
    {
        public WbcsRngCfg[] IRangeArray;
        public WbcsRngCfg[] VRangeArray;
    }

    public class WbcsRngCfg
    {
        public bool Enable;
        public double ControlMax;
        public double ControlMin;
    }
}
