namespace LobbyReactions.Players
{
    // Who owns a network view, as a pure answer: seats are addressed by
    // actor number. The owner counts only when it agrees with the creator.
    // -1 means "no valid actor": anything not owned at all, or owned by
    // someone other than its creator.
    internal static class AvatarOwnership
    {
        internal static int ActorOf(int ownerActorNr, int creatorActorNr)
        {
            if (ownerActorNr <= 0 || ownerActorNr != creatorActorNr) return -1;
            return ownerActorNr;
        }
    }
}
