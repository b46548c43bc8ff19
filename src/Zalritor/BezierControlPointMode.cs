// Whether a spline's handles around a joining point are kept in line.
namespace Zalritor
{
	public enum BezierControlPointMode
	{
		Free,
		Aligned
	}
}
