# Source this file: builds the 16-bit GDI+ stand-in (gdiplus16.c), writes a copy of Mono's config
# whose libgdiplus entries name it, and exports MONO_CONFIG so that Mono reads that copy.
gdiplus16=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
gcc -shared -fPIC -o "$gdiplus16/libgdiplus16.so" "$gdiplus16/gdiplus16.c" -Wl,--no-as-needed -L/usr/lib -l:libgdiplus.so.0 -ldl
sed "s|\"libgdiplus.so.0\"|\"$gdiplus16/libgdiplus16.so\"|g" /etc/mono/config > "$gdiplus16/mono.config"
export MONO_CONFIG="$gdiplus16/mono.config"
