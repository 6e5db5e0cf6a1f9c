/*
 * True when all given modifiers are held, even if others are too; ModifierKeys.None always passes.
 */
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Win32;

namespace Ralrarix.Kernel.UI
{
    public class KeyboardHelper
    {
        public static bool IsModifierKeyDown(ModifierKeys key)
        {
            return (Keyboard.Modifiers & key) == key;
        }
    }

     
}
