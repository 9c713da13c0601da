namespace LantaDor.Model
{
    public class CoConstDef
    {
        /// <summary>
        /// SM/WDF Record 의 mType (0: 일반 측정, 그 외: EIS)
        /// </summary>
        public enum eCmdType
        {
            WAVE = 0,
        }
    }
}
