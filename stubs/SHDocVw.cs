// Stand-in for Internet Explorer's COM interop assembly SHDocVw, which has no build here: the
// namespace alone, since the files name it in a using and use none of its types.
namespace SHDocVw {
}
