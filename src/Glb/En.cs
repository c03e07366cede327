/*
 * Declares an enum whose three values are numbered 0, 1 and 2 in order.
 */
namespace Glb {

	public enum En{
		GameModeinit=0,
		GameModeInitStart,
		GameModeStart,
	}
}
