using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Avalonia.Controls;
using Avalonia.Platform;

namespace Calibration;

/// <summary>
/// Ajustes nativos de ventana en macOS mediante el runtime de Objective-C.
/// </summary>
[SupportedOSPlatform("macos")]
internal static class MacWindowHelper
{
    private const string LibObjc = "/usr/lib/libobjc.dylib";

    /// <summary>Nivel de ventana por defecto para el overlay.</summary>
    public const nint DefaultWindowLevel = 1000;

    /// <summary>Visible en todos los escritorios y junto a apps a pantalla completa.</summary>
    private const nint OverlayCollectionBehavior = 257;

    /// <summary>Oculta el Dock y la barra de menús.</summary>
    private const nint HiddenPresentationOptions = 10;

    [DllImport(LibObjc, EntryPoint = "objc_getClass")]
    private static extern nint GetClass(string name);

    [DllImport(LibObjc, EntryPoint = "sel_registerName")]
    private static extern nint RegisterSelector(string name);

    /// <summary>
    /// All these overloads bind the same objc_msgSend entry; each one fixes the argument and return
    /// types that one selector expects.
    /// </summary>
    [DllImport(LibObjc, EntryPoint = "objc_msgSend")]
    private static extern nint SendMessage(nint receiver, nint selector);

    [DllImport(LibObjc, EntryPoint = "objc_msgSend")]
    private static extern void SendMessage(nint receiver, nint selector, nint argument);

    [DllImport(LibObjc, EntryPoint = "objc_msgSend")]
    private static extern bool SendMessageReturnsBool(nint receiver, nint selector, nint argument);

    [DllImport(LibObjc, EntryPoint = "objc_msgSend")]
    private static extern void SendMessage(nint receiver, nint selector, bool argument);

    /// <summary>Oculta el Dock y la barra de menús.</summary>
    public static void HideSystemUi()
    {
        SetPresentationOptions(HiddenPresentationOptions);
    }

    /// <summary>Restaura el Dock y la barra de menús.</summary>
    public static void ShowSystemUi()
    {
        SetPresentationOptions(0);
    }

    /// <summary>Hace que la ventana deje pasar los clics del ratón.</summary>
    public static void SetIgnoresMouseEvents(Window window)
    {
        // On other systems this does nothing, so shared code can call it unconditionally.
        if (!OperatingSystem.IsMacOS())
        {
            return;
        }

        IPlatformHandle? platformHandle = window.TryGetPlatformHandle();
        nint handle = platformHandle == null ? IntPtr.Zero : platformHandle.Handle;
        // Without a native handle the window is left unchanged.
        if (handle == IntPtr.Zero)
        {
            return;
        }

        // The handle may not be the window itself; if it does not respond to setLevel:, its window
        // is asked for instead.
        nint nsWindow = SendMessageReturnsBool(handle, RegisterSelector("respondsToSelector:"), RegisterSelector("setLevel:"))
            ? handle
            : SendMessage(handle, RegisterSelector("window"));
        if (nsWindow == IntPtr.Zero)
        {
            return;
        }

        // With this set, the overlay no longer receives any mouse input.
        SendMessage(nsWindow, RegisterSelector("setIgnoresMouseEvents:"), true);
    }

    private static void SetPresentationOptions(nint options)
    {
        if (!OperatingSystem.IsMacOS())
        {
            return;
        }

        nint application = SendMessage(GetClass("NSApplication"), RegisterSelector("sharedApplication"));
        if (application == IntPtr.Zero)
        {
            return;
        }

        // The options are a bit mask; 0 restores the default Dock and menu bar.
        SendMessage(application, RegisterSelector("setPresentationOptions:"), options);
    }

    /// <summary>
    /// Sube la ventana al nivel indicado y la muestra en todos los escritorios.
    /// </summary>
    public static void SetOverlayLevel(Window window, nint level = DefaultWindowLevel)
    {
        if (!OperatingSystem.IsMacOS())
        {
            return;
        }

        IPlatformHandle? platformHandle = window.TryGetPlatformHandle();
        nint handle = platformHandle == null ? IntPtr.Zero : platformHandle.Handle;
        if (handle == IntPtr.Zero)
        {
            return;
        }

        nint nsWindow = SendMessageReturnsBool(handle, RegisterSelector("respondsToSelector:"), RegisterSelector("setLevel:"))
            ? handle
            : SendMessage(handle, RegisterSelector("window"));
        if (nsWindow == IntPtr.Zero)
        {
            return;
        }

        // The collection behavior is applied on every call, even when the caller passes a custom
        // level.
        SendMessage(nsWindow, RegisterSelector("setLevel:"), level);
        SendMessage(nsWindow, RegisterSelector("setCollectionBehavior:"), OverlayCollectionBehavior);
    }
}
