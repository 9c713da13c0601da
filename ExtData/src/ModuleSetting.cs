/*
 * Stores technique_id as the single byte at position index in temp, while Reserved1 and Reserved2
 * keep their default of zero.
 */
namespace ExtData
{
    public class ModuleSetting
    {
        int _baseIndex;

        public byte technique_id;
        public ushort Reserved1;
        public ushort Reserved2;

        public ModuleSetting(byte[] temp, int index, uint version)
        {
            _baseIndex = index;
            // An index outside temp throws IndexOutOfRangeException from this line.
            technique_id = temp[_baseIndex];
        }
    }
}
