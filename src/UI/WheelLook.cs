namespace LobbyReactions.UI;

/// <summary>The family a reaction's tile is coloured by.</summary>
internal enum ReactionGroup
{
    Loot,
    Danger,
    Team,
    Feelings,
}

/// <summary>What the hub's one line shows.</summary>
internal enum HubShows
{
    Idle,
    Name,
    Countdown,
    Refusal,
}

/// <summary>A shape layer's role: the index of its colour in WheelShapeGraphic.RoleColors.</summary>
internal enum ShapeRole
{
    Ink = 0,
    Rim = 1,
    Plate = 2,
    Lip = 3,
    Beam = 4,
    Glow = 5,
    BeamCore = 6,
    Accent = 7,
    Body = 8,
    Ring = 9,
    Face = 10,
}
