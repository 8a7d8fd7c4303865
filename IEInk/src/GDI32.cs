using System.Runtime.InteropServices; 
namespace IEInk
{
/// <summary>
/// BitBlt takes its device contexts pointer-sized, as User32.GetWindowDC and Graphics.GetHdc give them;
/// the other handles travel as int.
/// </summary>
public class GDI32 
{ 
    [DllImport("GDI32.dll")] 
    public static extern bool BitBlt(System.IntPtr hdcDest,int nXDest,int nYDest, 
        int nWidth, int nHeight, 
        System.IntPtr hdcSrc, int nXSrc, int nYSrc, 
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
