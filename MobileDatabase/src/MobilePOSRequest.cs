using sollevik;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase
{
}
