namespace SimRaceTool.Desktop.Models;

/// <summary>
/// The games GameExt describes.
/// </summary>
internal enum GameEnum
{
    AssettoCorsaCompetizione,
    AssettoCorsa,
    F1_2023,
    F1_2022,
    F1_2021,
    F1_2020,
    DiRT_Rally_2,
}
