/*
 * Holds a nickname and a rating; Clone returns a new FriendData carrying the same two field
 * values.
 */
using System;

public class FriendData : ICloneable
{
    public string nickname;
    public int rating;

    public FriendData()
    {
    }

    public FriendData(string nickname, int rating)
    {
        this.rating = rating;
        this.nickname = nickname;
    }
    
    public object Clone()
    {
        return new FriendData(nickname, rating);
    }
}
