# Sourced by test.sh and start.sh: runs the stand-in ad feed as the HTTP proxy of what they start,
# until the sourcing script ends.
export http_proxy=http://127.0.0.1:18080 no_proxy=localhost,127.0.0.1
python3 stubs/adfeed/adfeed.py 18080 &
trap "kill $!" EXIT
