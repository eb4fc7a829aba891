/*
 * Finds routes in an undirected graph whose nodes are addressed by their position in the node list
 * and whose links name two such positions with a length. A constructor runs the search at once and
 * stores the node sequence for bestPath. The two-point form stores one route; the three-point form
 * chains legs i1 to i2, i2 to i3 and i3 to i1 into a loop. Each later leg searches a copy of the links
 * without those whose two ends both lie on the previous leg, which pushes it away from that leg. FindPath is a
 * best-first search that keeps per-node cost and parent records, an open list and a closed list,
 * then walks parents back from the destination.
 */
using System.Collections.Generic;

namespace TeltaZo
{
    #region AStar class
    public class AStar
    {
        /// <summary>
        /// Per-node search record, indexed like vNode; its parent fields form the chain that
        /// FindPath walks back once the destination is reached.
        /// </summary>
        private class SiteInfo
        {
            public int parent;                   // holds the index of parent node
            public int index;                    // holds the index of current node
            public double distanceFromOrigin;    // holds the distance function from origin to current node
            public double totalCost;             // holds the total cost function

            /*
			 * heuristicDistance holds the distance function from the node to the destination.  If set to 0, always
			 * assume a 0 distance which results in a Djikstra algorithm for faster processing.
			 */
            public double heuristicDistance;
        }

        public interface ILink
        {
            int iNode1 { get; }
            int iNode2 { get; }
            double distance { get; }
        }

        public interface INode
        {
            double HeuristicDistance(INode target);
        }

        // private data
        List<int> path;

        /// <summary>
        /// Leaves bestPath null when the destination cannot be reached.
        /// </summary>
        public AStar(List<INode> vNode, List<ILink> vLink, int iStart, int iEnd)
        {
            path = FindPath(vNode, vLink, iStart, iEnd);
        }

        /// <summary>
        /// If any leg fails, it returns early and bestPath stays null. It also returns early when
        /// i1 to i2 gives fewer than two nodes, for example i1 equal to i2, which gives just [i1].
        /// </summary>
        public AStar(List<INode> vNode, List<ILink> vLink, int i1, int i2, int i3)
        {
            List<int> Path2, Path3;
            List<ILink> tmpLinks = new List<ILink>(vLink);
            // Generazione del percorso da 1 a 2
            List<int> Path1 = FindPath(vNode, tmpLinks, i1, i2);

            // Rimozione dei tratti di 2 da 1 a 2 e di 3 da 2 a 1
            if (Path1 == null || Path1.Count < 2)
                // nessun percorso da portare indietro
                return;
            // Walks backwards so that RemoveAt never shifts a link that has not been visited yet.
            // Links are removed from a copy, so the caller's list stays whole.
            for (int i = tmpLinks.Count - 1; i >= 0; i--)
            {
                ILink lnk = tmpLinks[i];
                if (!Path1.Contains(lnk.iNode1))
                    continue;
                else if (!Path1.Contains(lnk.iNode2))
                    continue;
                else
                    tmpLinks.RemoveAt(i);
            }
            Path2 = FindPath(vNode, tmpLinks, i2, i3);
            if (Path2 == null)
                return;
            if (Path2.Count == 0)
                return;

            tmpLinks = new List<ILink>(vLink);
            for (int i = tmpLinks.Count - 1; i >= 0; i--)
            {
                ILink lnk = tmpLinks[i];
                if (!Path2.Contains(lnk.iNode1))
                    continue;
                else if (!Path2.Contains(lnk.iNode2))
                    continue;
                else
                    tmpLinks.RemoveAt(i);
            }
            Path3 = FindPath(vNode, tmpLinks, i3, i1);
            if (Path3 == null || Path3.Count == 0)
                return;
            else
            {
                // Joins the legs without repeating shared ends: Path2 drops its first node (i2,
                // already last in Path1), and Path3 drops both i3 and its final i1. Example:
                // [1,4,2], [2,5,3] and [3,6,1] give [1,4,2,5,3,6].
                path = new List<int>();
                for (int i = 0; i < Path1.Count; i++)
                    path.Add(Path1[i]);
                for (int i = 1; i < Path2.Count; i++)
                    path.Add(Path2[i]);
                for (int i = 1; i < Path3.Count - 1; i++)
                    path.Add(Path3[i]);
            }
        }

        /// <summary>
        /// Convenience overload that discards the route length.
        /// </summary>
        List<int> FindPath(List<INode> vNode, List<ILink> vLink, int iStart, int iEnd)
        {
            double pathLength;
            return FindPath(vNode, vLink, iStart, iEnd, out pathLength);
        }

        /// <summary>
        /// Returns the node indices from iStart to iEnd, or null if the open list empties first.
        /// pathLength is the summed link distance to iEnd, or 0 on failure. When iStart equals iEnd
        /// the loop stops at once, and the result is [iStart] with length 0.
        /// </summary>
        List<int> FindPath(List<INode> vNode, List<ILink> vLink, int iStart, int iEnd,
            out double pathLength)
        {
            // clear old path information
            List<SiteInfo> nodes = new List<SiteInfo>();

            // generate all the site information
            for (int i = 0; i < vNode.Count; i++)
            {
                // Every node gets a record, so iStart, iEnd and every link end must be valid
                // indices of vNode. The heuristic toward iEnd is measured once per node.
                SiteInfo np = new SiteInfo
                {
                    parent = -1, // no parent yet
                    index = i, // current node
                    distanceFromOrigin = 0, // no function yet
                    totalCost = 0, // no function yet
                    heuristicDistance = vNode[i].HeuristicDistance(vNode[iEnd]) // heuristic function
                };
                nodes.Add(np);
            }

            // Make a path of just the origin
            List<int> openList = new List<int>();
            List<int> closedList = new List<int>();
            openList.Add(iStart);

            // Runs until the open list is empty or the destination is taken from it.
            while (openList.Count > 0)
            {
                // Find the open node with the lowest cost
                int currentNode = -1;
                double currentCost = 0;
                // Linear scan of the open list. On equal costs the earlier entry wins, because
                // only a strictly lower cost replaces it. currentNode is a position in
                // openList, not a node index.
                for (int i = 0; i < openList.Count; i++)
                {
                    double tempCost = nodes[openList[i]].totalCost;
                    if (currentNode < 0 || tempCost < currentCost)
                    {
                        currentCost = tempCost;
                        currentNode = i;
                    }
                }

                // Get the coordinate of the node with the lowest cost value
                int host = openList[currentNode];
                if (host == iEnd)
                    break;

                // remove this coordinate from the list of available sites
                openList.RemoveAt(currentNode);

                SiteInfo currentSite = nodes[host];

                // Go through all the connections from this site
                for (int i = 0; i < vLink.Count; i++)
                {
                    // Links are undirected: whichever end matches host gives the neighbour. Every
                    // link is scanned for every expanded node.
                    ILink link = vLink[i];
                    int neighbour;
                    if (link.iNode1 == host)
                        neighbour = link.iNode2;
                    else if (link.iNode2 == host)
                        neighbour = link.iNode1;
                    else
                        neighbour = -1;
                    if (neighbour < 0)
                        continue;
                    // Skipping the parent avoids stepping straight back along the link just used.
                    if (neighbour == currentSite.parent)
                        continue;
                    SiteInfo candidateSite = nodes[neighbour];
                    // Cost is the distance so far plus the neighbour's heuristic. For example, 3
                    // travelled, a link of 2 and a heuristic of 4 give distanceFromOrigin 5 and totalCost
                    // 9.
                    double distanceFromOrigin = currentSite.distanceFromOrigin + link.distance;
                    double totalCost = distanceFromOrigin + candidateSite.heuristicDistance;
                    // A neighbour that is already open or closed keeps its record when its cost is
                    // no worse. Otherwise it is taken out of whichever list holds it and reopened
                    // with host as parent. The start node keeps parent -1, because its closed cost
                    // of 0 is never beaten by non-negative distances.
                    int n1 = openList.IndexOf(neighbour);
                    if (n1 >= 0)
                        if (candidateSite.totalCost <= totalCost)
                            // path presente e meglio
                            continue;

                    int n2 = closedList.IndexOf(neighbour);
                    if (n2 >= 0)
                        if (candidateSite.totalCost <= totalCost)
                            continue;

                    if (n1 >= 0)
                        openList.RemoveAt(n1);
                    if (n2 >= 0)
                        closedList.RemoveAt(n2);
                    candidateSite.parent = host;
                    candidateSite.distanceFromOrigin = distanceFromOrigin;
                    candidateSite.totalCost = totalCost;
                    openList.Add(neighbour);
                }

                // add site to completed path
                closedList.Add(host);
            }

            pathLength = 0;
            // A non-empty open list here means the loop stopped on iEnd.
            if (openList.Count > 0)
            {
                // Return the optimal distance along the path
                pathLength = nodes[iEnd].distanceFromOrigin;
                // Re-generate the path through the site route
                int k = iEnd;
                List<int> cPath = new List<int>();
                // Follows parents until the start's -1; the Contains check stops the walk if the
                // parent chain ever loops back on itself.
                while (k >= 0)
                {
                    // Insert coordinates ahead in the list
                    if (cPath.Contains(k))
                        break;
                    cPath.Insert(0, k);
                    k = nodes[k].parent;
                }
                return cPath;
            }
            return null;
        }

        /// <summary>
        /// Null until a route is found; the constructors show when it stays null.
        /// </summary>
        public List<int> bestPath
        {
            get { return path; }
        }
    }
    #endregion
}
