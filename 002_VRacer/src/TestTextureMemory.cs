/*
 * Profiles texture memory outside VR: it gathers every loaded Texture2D and RenderTexture,
 * estimates each one's size in KB from dimensions and format, sorts both lists largest first and
 * totals them in MB. Results appear in an on-screen panel with buttons, in the inspector fields,
 * and in the log or text files. Refresh runs both scans and is called before each file report and
 * after CreateTexture, so shown numbers follow the latest scan.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using System.IO;
using Meltetor.VR;

public class TestTextureMemory : MonoBehaviour
{
    public int width = 1024;
    public int height = 1024;
    public bool mip = true;

    public List<Texture2D> _texFiltered = new List<Texture2D>();
    public List<RenderTexture> _rtFiltered = new List<RenderTexture>();

    public int rtCount;
    public int texCount;
    public int texVRAM;
    public int rtVRAM;

    public RenderTexture[] _rt;
    public Texture2D[] _tex;

    public TextureFormat format;

    void Start()
    {
        // A disabled behaviour gets no OnGUI calls, so the panel never appears in VR.
        if ( VRInput.isVR )
            enabled = false;
    }

    [ContextMenu("Refresh")]
    void Refresh()
    {
        ProfileTexture2D();
        ProfileRenderTexture();
    }

    [ContextMenu("ProfileTexture2D")]
    void ProfileTexture2D()
    {
        _tex = Resources.FindObjectsOfTypeAll<Texture2D>();

        _texFiltered.Clear();

        var hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
        var hideFlags2 = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset;

        foreach ( Texture2D t in _tex )
        {
            // Only textures whose flags equal one of these three exact combinations are skipped;
            // any other mix, even one of these plus an extra flag, is kept.
            if ( t.hideFlags == HideFlags.HideAndDontSave || t.hideFlags == hideFlags || t.hideFlags == hideFlags2 )
                continue;
            
            _texFiltered.Add( t );
        }

        // Counted after filtering, while rtCount below counts the unfiltered array.
        texCount = _texFiltered.Count;

        // Comparing y with x sorts descending, so the largest estimate comes first.
        _texFiltered.Sort((x,y) => TextureMemory(y).CompareTo( TextureMemory(x) ) );
        texVRAM = GetTexture2DVramUsage();
    }

    [ContextMenu("ProfileRenderTexture")]
    void ProfileRenderTexture()
    {
        _rt = Resources.FindObjectsOfTypeAll<RenderTexture>();

        _rtFiltered.Clear();

        foreach ( RenderTexture t in _rt )
        {
            if ( t == null)
                continue;

            _rtFiltered.Add( t );
        }

        _rtFiltered.Sort( ( x, y ) => RTMemory( y ).CompareTo(RTMemory( x )));
        rtCount = _rt.Length;
        rtVRAM = GetRenderTextureVramUsage();
    }

    private int TextureMemory( Texture2D t )
    {
        // Starts at 4 bytes per pixel and grows by 30% when mipmapCount is above zero, e.g.
        // 1024x1024 DXT1 with mips: 4,194,304 × 1.3 → 5,452,595, / 8 → 681,574, / 1024 → 665 KB.
        int a = t.width * t.height * 4;

        if ( t.mipmapCount > 0 )
            a = Mathf.RoundToInt( 1.3f * a );

        // Formats not listed keep the full 4-byte-per-pixel figure.
        switch ( t.format )
        {
            case TextureFormat.DXT1:
                a /= 8; break;

            case TextureFormat.Alpha8:
            case TextureFormat.DXT5:
            case TextureFormat.BC7:
                a /= 4; break;

            case TextureFormat.ARGB4444:
            case TextureFormat.RGB24:
            case TextureFormat.RGB565:
                a /= 2; break;
        }

        return a /1024; 
    }

    private int RTMemory( RenderTexture rt )
    {
        if ( rt == null )
            return 0;

        // Conversion to KB happens before the format halving, e.g. 1920x1080 RGB565: 8,294,400 /
        // 1024 = 8100, then 4050 KB; other formats count as 4 bytes per pixel.
        int a = rt.width * rt.height * 4 / 1024;

        var f = rt.format;
        switch ( f )
        {
            case RenderTextureFormat.RGB565:
            case RenderTextureFormat.ARGB4444:
            case RenderTextureFormat.ARGB1555:
                a /= 2;
                break;
        }

        return a;
    }

    int GetTexture2DVramUsage()
    {
        long  total = 0;

        foreach ( Texture2D t in _texFiltered )
        {
            total += TextureMemory( t );
        }

        // KB are summed in a long and then turned into whole MB, dropping the remainder.
        total /= 1024;

        return (int)total;
    }

    int GetRenderTextureVramUsage()
    {
        long total = 0;

        foreach ( RenderTexture rt in _rtFiltered )
        {
            total += RTMemory( rt );
        }

        total /= 1024;

        return (int)total;
    }

    [ContextMenu("Report")]
    private void ReportToLog()
    {
        foreach ( Texture2D t in _texFiltered )
        {
            // This mem figure comes from the profiler's runtime size, not from the TextureMemory
            // estimate used in the panel and files.
            Debug.Log( t.name +" "+ t.width +" "+ t.height +" format=" + t.format + " mem=" + ( Profiler.GetRuntimeMemorySizeLong( t ) / 2048 ) );
        }

        Debug.Log( "RENDER TEXTURES" );

        foreach ( RenderTexture rt in _rtFiltered )
        {
            Debug.Log( rt.name + " " + rt.width + " " + rt.height + " format=" + rt.format + " mem=" + RTMemory(rt) );
        }
    }

    private void ReportTexture2DToFile()
    {
        // Rescans first so the header total and list match the current scene; the file at the
        // fixed path is overwritten on each run.
        Refresh();

        string txt = "TEXTURE2D: " + texVRAM + "mb";

        foreach ( Texture2D t in _texFiltered )
        {
            txt += "\n" + t.name + " " + t.width + " " + t.height + " format=" + t.format + " estimated mem=" + TextureMemory( t );
        }

        File.WriteAllText( "f:/temp/VRACER_Texture2D.txt", txt );
    }

    private void ReportRenderTextureToFile()
    {
        Refresh();

        string txt = "RENDER TEXTURE: " + rtVRAM + "mb";

        foreach ( RenderTexture t in _rtFiltered )
        {
            txt += "\n" + t.name + " " + t.width + " " + t.height + " format=" + t.format + " estimated mem=" + RTMemory( t );
        }

        File.WriteAllText( "f:/temp/VRACER_RenderTexture.txt", txt );
    }

    private void OnGUI()
    {
        if ( GUILayout.Button("Create") )
        {
            CreateTexture();
        }

        if ( GUILayout.Button( "Refresh" ) )
        {
            Refresh();
        }

        if ( GUILayout.Button("Texture2D Report") )
        {
            ReportTexture2DToFile();
        }

        if ( GUILayout.Button("RenderTexture Report") )
        {
            ReportRenderTextureToFile();
        }

        GUI.contentColor = Color.black;
        // Counts and MB totals from the most recent scan, redrawn every GUI pass.
        GUILayout.Label( "RT=" + rtCount +" Tex=" + texCount+"  RT VRAM="+ rtVRAM +" Tex VRAM="+ texVRAM);        
    }

    void CreateTexture()
    {
        // Uses the inspector's size, format and mip settings, while the render texture is always
        // ARGB32 with no depth buffer; names take the current list counts, and Refresh then picks
        // both up.
        var t = new Texture2D( width, height, format, mip );
        t.name = "MyTex_" + _texFiltered.Count;

        var rt = new RenderTexture( width, height, 0, RenderTextureFormat.ARGB32 );
        rt.name = "MyRT_" + _rtFiltered.Count;

        Refresh();
    }
}
