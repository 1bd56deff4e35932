/*
 * Wraps a two-dimensional array of per-cell values for one navigation grid layer, with
 * bounds-checked reads that fall back to a default value; that default is never written into the
 * array, which starts with the element type's own default.
 */
using UnityEngine;

public class NavigationGridLayer<T>
{
    private T mDefaultValue;
    private T[,] mGrid;
    private int mWidth;
    private int mHeight;
    private NavigationGrid mNavigationGrid;

    public NavigationGridLayer(NavigationGrid grid, int height, int width, T defaultValue)
    {
        mNavigationGrid = grid;
        mHeight = height;
        mWidth = width;
        mGrid = new T[height, width];
        mDefaultValue = defaultValue;
    }

    public bool IsCellValid(Vector2 cell)
    {
        return IsCellValid(Mathf.FloorToInt(cell.x), Mathf.FloorToInt(cell.y));
    }

    public bool IsCellValid(int x, int y)
    {
        return x >= 0 && y >= 0 && x < mWidth && y < mHeight;
    }

    /// <summary>
    /// Flooring rather than casting matters for negatives: (-0.5, 3) floors to (-1, 3), which is
    /// out of range, while a cast would give (0, 3).
    /// </summary>
    public T GridValue(Vector2 cell)
    {
        return GridValue(Mathf.FloorToInt(cell.x), Mathf.FloorToInt(cell.y));
    }

    public T GridValue(int x, int y)
    {
        if (!IsCellValid(x, y))
        {
            return mDefaultValue;
        }

        return Grid[x, y];
    }

    /// <summary>
    /// Reads and writes through this array skip the bounds check.
    /// </summary>
    public T[,] Grid
    {
        get
        {
            return mGrid;
        }
    }

    public int Width
    {
        get
        {
            return mWidth;
        }
    }

    public int Height
    {
        get
        {
            return mHeight;
        }
    }

    public NavigationGrid NavigationGrid
    {
        get
        {
            return mNavigationGrid;
        }
    }
}
