namespace Update
{
    class UpdateFileInfo
    {
    }
}
