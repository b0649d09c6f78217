using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LogBook.Rotator;

/// <summary>
/// Binding P/Invoke sulla libreria Hamlib per i rotatori. Il nome logico
/// della libreria viene risolto sul file nativo della piattaforma.
/// </summary>
internal static partial class HamlibRot
{
    /// <summary>
    /// Filled by OnModel only while Models runs; it is null otherwise, so a stray callback adds
    /// nothing.
    /// </summary>
    private static List<RotorModel>? _collect;

    /// <summary>
    /// The static constructor runs before the first native call of this class, so the resolver is
    /// always registered in time.
    /// </summary>
    static HamlibRot()
    {
        // Il nome logico "hamlibrot" viene mappato sui file Hamlib della piattaforma.
        try
        {
            NativeLibrary.SetDllImportResolver(typeof(HamlibRot).Assembly, Resolve);
        }
        catch (InvalidOperationException)
        {
            // resolver già registrato per l'assembly
        }
    }

    private const string Lib = "hamlibrot";

    private static IntPtr Resolve(string name, System.Reflection.Assembly asm, DllImportSearchPath? path)
    {
        // Other library names return zero, which leaves them to the runtime's default probing.
        if (name != Lib) return IntPtr.Zero;
        // The first candidate that loads wins. On Windows that is the application folder, then its
        // hamlib subfolder, then the system search path.
        foreach (var candidate in OperatingSystem.IsWindows()
            ? new[] { Path.Combine(AppContext.BaseDirectory, "libhamlib-4.dll"),
                      Path.Combine(AppContext.BaseDirectory, "hamlib", "libhamlib-4.dll"),
                      "libhamlib-4.dll" }
            : OperatingSystem.IsMacOS()
                ? new[] { "libhamlib.4.dylib",
                          "/opt/homebrew/lib/libhamlib.4.dylib",
                          "/usr/local/lib/libhamlib.4.dylib" }
                : new[] { "libhamlib.so.4", "libhamlib.so" })
        {
            if (NativeLibrary.TryLoad(candidate, out var h)) return h;
        }
        // Zero sends the runtime back to its default search. If that also fails, the first call
        // throws DllNotFoundException, which Available catches.
        return IntPtr.Zero;
    }

    [LibraryImport(Lib)]
    public static partial void rig_set_debug(int level);

    [LibraryImport(Lib)]
    public static partial nint rot_init(uint model);

    [LibraryImport(Lib)]
    public static partial int rot_open(nint rot);

    [LibraryImport(Lib)]
    public static partial int rot_close(nint rot);

    [LibraryImport(Lib)]
    public static partial int rot_cleanup(nint rot);

    [LibraryImport(Lib)]
    public static partial int rot_set_position(nint rot, float az, float el);

    // out mantenuti sui puntatori *_get_* perché signature Hamlib tipate `float*`.
    [LibraryImport(Lib)]
    public static partial int rot_get_position(nint rot, out float az, out float el);

    [LibraryImport(Lib)]
    public static partial int rot_stop(nint rot);

    [LibraryImport(Lib)]
    public static partial nint rigerror(int code);

    [LibraryImport(Lib)]
    public static partial int rot_load_all_backends();

    // rot_token_lookup/rot_set_conf prendono `const char *` in UTF-8 e un token `long` C.
    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial CLong rot_token_lookup(nint rot, string name);

    /// <summary>
    /// CLong follows the platform C long: 32 bits on Windows, 64 on Linux and macOS. The token
    /// passed here comes from rot_token_lookup.
    /// </summary>
    [LibraryImport(Lib, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial int rot_set_conf(nint rot, CLong token, string val);

    // ---------------------------------------------------------------- catalogo

    /// <summary>I modelli rotatore presenti nella libreria.</summary>
    public static IReadOnlyList<RotorModel> Models()
    {
        // Each call starts a fresh list. The finally block clears it even if the enumeration
        // throws.
        _collect = [];
        try
        {
            // The catalogue is empty until the backends are loaded; level 0 keeps the load quiet.
            rig_set_debug(0);
            rot_load_all_backends();
            unsafe
            {
                rot_list_foreach(&OnModel, IntPtr.Zero);
            }
            // Ordine stabile per costruttore e nome.
            return _collect.OrderBy(m => m.Manufacturer).ThenBy(m => m.Name).ToList();
        }
        finally
        {
            _collect = null;
        }
    }

    [LibraryImport(Lib)]
    public static unsafe partial int rot_list_foreach(delegate* unmanaged[Cdecl] <IntPtr, IntPtr, int> cfunc, IntPtr data);

    /// <summary>
    /// An exception must not escape into native code from an UnmanagedCallersOnly method, hence the
    /// catch-all below.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
    private static int OnModel(IntPtr caps, IntPtr data)
    {
        try
        {
            // The id is the first int of caps. The model and manufacturer pointers sit one and two
            // pointer sizes in: offsets 8 and 16 on 64 bits, 4 and 8 on 32.
            var id = Marshal.ReadInt32(caps);
            var model = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(caps, IntPtr.Size)) ?? "";
            var mfg = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(caps, IntPtr.Size * 2)) ?? "";
            // Il tipo del rotatore segue i puntatori iniziali della struttura;
            // un valore fuori intervallo vale come tipo assente (0).
            var type = Marshal.ReadInt32(caps, IntPtr.Size * 5 + 4);
            _collect?.Add(new RotorModel(id, mfg, model, type is >= 0 and < 256 ? type : 0));
        }
        catch (Exception)
        {
            // entry illeggibile: niente da esporre, la lista va avanti
        }
        // Returning 1 asks the enumeration to go on to the next model.
        return 1;
    }

    /// <summary>Verifica che la libreria nativa sia caricabile.</summary>
    public static bool Available()
    {
        try
        {
            // This cheap call forces the library to load, and level 0 silences its debug output.
            rig_set_debug(0);
            return true;
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
        {
            return false;
        }
    }

    /// <summary>Testo di errore Hamlib per un codice negativo.</summary>
    public static string Error(int code)
    {
        try
        {
            // A null message pointer falls back to the numeric code. Newer Hamlib releases put their
            // debug history before the error text, so only the last line is kept.
            return Marshal.PtrToStringUTF8(rigerror(code))?.Trim().Split('\n')[^1].Trim() ?? $"errore {code}";
        }
        catch (Exception)
        {
            return $"errore {code}";
        }
    }
}
