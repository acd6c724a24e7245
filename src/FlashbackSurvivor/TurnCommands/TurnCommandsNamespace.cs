namespace FlashbackSurvivor.TurnCommands
{
    /// <summary>
    /// The survivor battle's turn-commands namespace. GunbotEnemy, PixelRaiderEnemy,
    /// PossessedRustEnemy and RustUnit import it and use no type from it.
    /// </summary>
    internal static class TurnCommandsNamespace
    {
    }
}
