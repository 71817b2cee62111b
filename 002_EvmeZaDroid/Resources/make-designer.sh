#!/usr/bin/env bash
# Writes Resource.designer.cs from the resources here with Debian's aapt (packages aapt and
# android-framework-res), as the Android build would. Layout names keep their case in C#; aapt gets
# lower-case file names, as the Android build hands them over.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
work="$(mktemp -d)"
trap 'rm -rf "$work"' EXIT
mkdir -p "$work/res" "$work/gen"
for dir in "$here"/*/; do
    name="$(basename "$dir")"
    mkdir -p "$work/res/$name"
    for f in "$dir"*; do cp "$f" "$work/res/$name/$(basename "$f" | tr 'A-Z' 'a-z')"; done
done
aapt package -f -m -J "$work/gen" -M "$here/AndroidManifest.xml" -S "$work/res" \
    -I /usr/share/android-framework-res/framework-res.apk
python3 - "$work/gen" "$here" > "$here/Resource.designer.cs" <<'PY'
import os, re, sys
gen, here = sys.argv[1], sys.argv[2]
rjava = open(next(os.path.join(d, f) for d, _, fs in os.walk(gen) for f in fs if f == 'R.java')).read()
original = {}
for d in os.listdir(here):
    if os.path.isdir(os.path.join(here, d)):
        for f in os.listdir(os.path.join(here, d)):
            original[os.path.splitext(f)[0].lower()] = os.path.splitext(f)[0]
print('// Written by make-designer.sh from the resources beside it; do not edit.')
print('namespace EvmeZa.Droid\n{\n\tpublic partial class Resource\n\t{')
for kind, body in re.findall(r'public static final class (\w+) \{(.*?)\n    \}', rjava, re.S):
    if kind == 'styleable':
        continue
    print('\t\tpublic partial class %s\n\t\t{' % kind.capitalize())
    for name, value in re.findall(r'public static final int (\w+)=(0x[0-9a-f]+);', body):
        cs = name if kind == 'id' else original.get(name, name)
        print('\t\t\tpublic const int %s = %d;' % (cs.replace('.', '_'), int(value, 16)))
    print('\t\t}')
print('\t}\n}')
PY
