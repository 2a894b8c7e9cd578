/*
 * Event argument type with no data of its own beyond EventArgs.
 */
using System;

namespace App
{
    internal class CompletedEventArgs : EventArgs
    {
        public CompletedEventArgs()
        {
        }
    }
}
