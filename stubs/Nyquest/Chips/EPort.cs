// Stand-in for the maker's chip module definitions (Nyquest.Chips.Module): the I/O ports of a chip.
namespace Nyquest.Chips.Module
{
    public enum EPort
    {
        Invaild = -1,
        PA,
        PB,
        PC,
        PD
    }
}
