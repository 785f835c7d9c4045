#!/bin/bash
# Regenerates Resource.designer.cs from the resources here, using aapt.
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
tmp="$(mktemp -d)"
trap 'rm -rf "$tmp"' EXIT
mkdir "$tmp/res" "$tmp/gen"
cp -r "$here/layout" "$here/drawable" "$here/xml" "$tmp/res/"
aapt package -f -m -J "$tmp/gen" -M "$here/../Properties/AndroidManifest.xml" \
  -S "$tmp/res" -I /usr/share/android-framework-res/framework-res.apk
awk '
  BEGIN { print "// Generated from Resources/ by aapt via regenerate.sh; do not edit."
          print "namespace MobiHybrid.Droid"; print "{"
          print "    public partial class Resource"; print "    {" }
  /static final class/ { name = toupper(substr($5, 1, 1)) substr($5, 2); n = 0; next }
  /static final int/ { split($5, kv, "[=;]")
    if (n++ == 0) { print "        public partial class " name; print "        {" }
    print "            public const int " kv[1] " = " kv[2] ";"; next }
  /^    }/ { if (n > 0) print "        }" }
  END { print "    }"; print "}" }
' "$(find "$tmp/gen" -name R.java)" > "$here/Resource.designer.cs"
