using System.Runtime.InteropServices; 
namespace IEInk
{
/// <summary>
/// Handles travel as int, matching the Int32 DC values that User32 returns and its callers pass on.
/// </summary>
public class GDI32 
{ 
    [DllImport("GDI32.dll")] 
    public static extern bool BitBlt(int hdcDest,int nXDest,int nYDest, 
        int nWidth, int nHeight, 
        int hdcSrc, int nXSrc, int nYSrc, 
        int dwRop); 
    /// <summary>
    /// Each bitmap from CreateCompatibleBitmap needs DeleteObject, and each DC from
    /// CreateCompatibleDC needs DeleteDC.
    /// </summary>
    [DllImport("GDI32.dll")] 
    public static extern int CreateCompatibleBitmap(int hdc, 
        int nWidth, int nHeight); 

    [DllImport("GDI32.dll")] 
    public static extern int CreateCompatibleDC(int hdc); 

    [DllImport("GDI32.dll")] 
    public static extern bool DeleteDC(int hdc); 

    [DllImport("GDI32.dll")] 
    public static extern bool DeleteObject(int hObject); 

    [DllImport("GDI32.dll")] 
    public static extern int GetDeviceCaps(int hdc, int nIndex); 

    [DllImport("GDI32.dll")] 
    public static extern int SelectObject(int hdc, int hgdiobj); 
} 
}
