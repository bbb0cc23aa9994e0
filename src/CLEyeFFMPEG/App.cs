using System.Windows;

namespace CLEyeFFMPEG {
    public partial class App : Application {

    }
}
