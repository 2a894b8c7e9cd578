namespace ElbeTor.AllaRo.Global
{
    // Framework-wide helpers shared by the ElbeTor parts; DataHelper imports this namespace.
}
