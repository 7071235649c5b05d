using System.Windows;

namespace MatrixUpdate
{
    /// <summary>
    /// The start: opens FirstWindow, where the user picks TCP or UDP.
    /// </summary>
    public partial class App : Application
    {
    }
}
