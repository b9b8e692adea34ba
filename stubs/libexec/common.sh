# Shared by the macOS command stand-ins in stubs/bin and stubs/libexec (sourced, not run):
# where the catalogs and apps are, and reading/writing a key of an app's Info.plist.
STUBS=$(cd "$(dirname "$(readlink -f "${BASH_SOURCE[0]}")")/.." && pwd)
CATALOGS=$STUBS/catalogs
APPS=/Applications
PREFIX=${HOMEBREW_PREFIX:-/usr/local}

# plist_get <plist> <key>: the <string> after <key>, XML entities undone.
plist_get() {
  sed -n "/<key>$2<\/key>/{n;s/.*<string>\(.*\)<\/string>.*/\1/p;q}" "$1" |
    sed 's/&lt;/</g; s/&gt;/>/g; s/&amp;/\&/g'
}

# plist_set <plist> <key> <value>: replaces the <string> after <key>.
plist_set() {
  local v; v=$(printf '%s' "$3" | sed 's/[&/\]/\\&/g')
  sed -i "/<key>$2<\/key>/{n;s/<string>.*<\/string>/<string>$v<\/string>/}" "$1"
}

# catalog <file> <field-no> <value>: the first line of catalogs/<file> whose field matches.
catalog() {
  grep -v '^#' "$CATALOGS/$1" | awk -F'|' -v f="$2" -v v="$3" '$f == v { print; exit }'
}

# newer <a> <b>: true when version b sorts after version a.
newer() {
  [ "$1" != "$2" ] && [ "$(printf '%s\n%s\n' "$1" "$2" | sort -V | tail -n1)" = "$2" ]
}
