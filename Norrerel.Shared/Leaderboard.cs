namespace Norrerel.Shared;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// One standing on a leaderboard: a ranked pilot or a ranked clan.
/// </summary>
public sealed class BoardRow {
    public double Place;
    public string Name = "";
    /// <summary>
    /// Race and Clan have no default and may be null, unlike Name.
    /// </summary>
    public string Race;
    public string Clan;
    public double Value;
    /// <summary>
    /// Nullable, so a row may carry no extra figure.
    /// </summary>
    public double? Extra;

    public BoardRow() {
    }
}

/// <summary>
/// A leaderboard request.
/// </summary>
public sealed class BoardRequestMessage : ClientMessage {
    /// <summary>
    /// Defaults to "level" when the request names no other board.
    /// </summary>
    public string Kind = "level";

    public BoardRequestMessage()
        : base("board") {
    }
}

/// <summary>
/// The leaderboard answer: the rows and the asking pilot's own line.
/// </summary>
public sealed class BoardMessage : ServerMessage {
    public string Kind = "";
    public List<BoardRow> Rows = new List<BoardRow>();
    public BoardRow Mine;

    public BoardMessage()
        : base("boardInfo") {
    }
}
