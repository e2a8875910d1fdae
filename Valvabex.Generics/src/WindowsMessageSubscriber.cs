/*
 * A delegate that receives a Windows Forms message handed to subscribers.
 */
using System.Windows.Forms;

namespace Valvabex.Generics
{
    public delegate void WindowsMessageSubscriber(Message Received);
}
