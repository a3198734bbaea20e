using System.Windows;

namespace PSX.NET.EFB.Windows
{
    public partial class App : Application
    {
    }
}
