namespace ProxyHeat
{
}
