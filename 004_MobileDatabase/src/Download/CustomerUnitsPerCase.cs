namespace MobileDatabase.Download
{
}
