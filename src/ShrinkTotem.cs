namespace ShrinkTotem
{
}
