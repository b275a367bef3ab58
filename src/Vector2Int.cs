/// <summary>
/// Plain mutable pair of integer x and y fields, left at zero by the parameterless constructor.
/// </summary>
public class Vector2Int
{
	public int x;
	public int y;

	public Vector2Int ()
	{}

	public Vector2Int (int x, int y)
	{
		this.x = x;
		this.y = y;
	}
}
