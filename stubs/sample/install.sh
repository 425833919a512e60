#!/usr/bin/env bash
# Stand-in for the two installed products: copies a source install (R1) and a target install (R2)
# into DIR and registers them in Mono's registry, then prints the command that migrates them.
set -euo pipefail
DIR=$(mkdir -p "${1:?usage: install.sh DIR}" && cd "$1" && pwd)
HERE=$(cd "$(dirname "$0")" && pwd)
rm -rf "$DIR/R1" "$DIR/R2"
cp -r "$HERE/R1" "$HERE/R2" "$DIR/"
csharp -e '
var user = Microsoft.Win32.Registry.CurrentUser;
user.DeleteSubKeyTree("Software\\Sample", false);
foreach (var name in new[] { "R1", "R2" }) {
    using (var key = user.CreateSubKey("Software\\Sample\\" + name)) {
        key.SetValue("RoamableRootFolder", "'"$DIR"'/" + name);
        key.SetValue("InstallDir", "'"$DIR"'/" + name + "/Install");
        key.SetValue("Version", name == "R1" ? "23.0" : "24.1");
    }
}
using (var general = user.CreateSubKey("Software\\Sample\\R1\\Profiles\\Sample\\General"))
    general.SetValue("ToolPalettePath", "'"$DIR"'/R1/Support/ToolPalette;'"$DIR"'/R1/MyPalettes");
'
echo "MONO_IOMAP=all xvfb-run -a mono $(cd "$HERE/../.." && pwd)/src/bin/Debug/net48/ADMigrator.exe 'Software\\Sample\\R1' 'Software\\Sample\\R2' Sample"
