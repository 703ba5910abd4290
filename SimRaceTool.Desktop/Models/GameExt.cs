/*
 * Extension methods give each listed GameEnum value an image pack URI, an app ID, an executable
 * name and a display name. Every method switches over the same seven values and throws
 * NotImplementedException for any other, so a new game needs a case in all four.
 */
namespace SimRaceTool.Desktop.Models;

internal static class GameExt
{
    internal static string GetImage(this GameEnum game)
    {
        // Pack URIs resolve to resources built into the application, so each image must be
        // included under Assets as a resource.
        return game switch
        {
            GameEnum.AssettoCorsaCompetizione => "pack://application:,,,/Assets/game_acc.png",
            GameEnum.AssettoCorsa => "pack://application:,,,/Assets/game_ac.png",
            GameEnum.F1_2023 => "pack://application:,,,/Assets/game_f1_23.png",
            GameEnum.F1_2022 => "pack://application:,,,/Assets/game_f1_22.png",
            GameEnum.F1_2021 => "pack://application:,,,/Assets/game_f1_21.png",
            GameEnum.F1_2020 => "pack://application:,,,/Assets/game_f1_20.png",
            GameEnum.DiRT_Rally_2 => "pack://application:,,,/Assets/game_dirt_rally_2.0.png",
            _ => throw new NotImplementedException()
        };
    }

    internal static string GetAppId(this GameEnum game)
    {
        // F1_2022, F1_2021 and F1_2020 get an empty string rather than an exception.
        return game switch
        {
            GameEnum.AssettoCorsaCompetizione => "805550",
            GameEnum.AssettoCorsa => "244210",
            GameEnum.F1_2023 => "2108330",
            GameEnum.F1_2022 => "",
            GameEnum.F1_2021 => "",
            GameEnum.F1_2020 => "",
            GameEnum.DiRT_Rally_2 => "690790",
            _ => throw new NotImplementedException()
        };
    }

    internal static string GetExeName(this GameEnum game)
    {
        // The same three F1 values return an empty executable name.
        return game switch
        {
            GameEnum.AssettoCorsaCompetizione => "acc.exe",
            GameEnum.AssettoCorsa => "AssettoCorsa.exe",
            GameEnum.F1_2023 => "F1_23.exe",
            GameEnum.F1_2022 => "",
            GameEnum.F1_2021 => "",
            GameEnum.F1_2020 => "",
            GameEnum.DiRT_Rally_2 => "dirtrally2.exe",
            _ => throw new NotImplementedException()
        };
    }

    internal static string GetGameName(this GameEnum game)
    {
        // Display names are non-empty for every listed value, unlike app IDs and executable names.
        return game switch
        {
            GameEnum.AssettoCorsaCompetizione => "Assetto Corsa Competizione",
            GameEnum.AssettoCorsa => "Assetto Corsa",
            GameEnum.F1_2023 => "F1 2023",
            GameEnum.F1_2022 => "F1 2022",
            GameEnum.F1_2021 => "F1 2021",
            GameEnum.F1_2020 => "F1 2020",
            GameEnum.DiRT_Rally_2 => "DiRT Rally 2.0",
            _ => throw new NotImplementedException()
        };
    }
}
