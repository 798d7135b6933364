/*
 * Player send modes; AddAndPlay and ReplaceAndPlay reuse Load's and Replace's values.
 */
namespace BellaNor
{
	public enum SendToPlayerType
    {
        Add = 0,
        Load = 1,
        Replace = 2,
        AddAndPlay = Load,
        ReplaceAndPlay = Replace,
    }
}
